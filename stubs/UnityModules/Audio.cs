// Stand-in for UnityEngine's AudioSource: no sound is made. Play starts the clip, which plays for
// its length in real (unscaled) time unless it loops; PlayOneShot plays over it without changing
// the source's state. It keeps the clip, volume and loop the game sets.
using System;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;
        [NonSerialized] bool _playing;
        [NonSerialized] float _time;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool isPlaying => _playing;

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            _playing = true;
            _time = 0f;
        }

        public void PlayOneShot(AudioClip clip) { }

        void Update()
        {
            if (!_playing) return;
            if (m_Clip == null) { _playing = false; return; }
            _time += Time.unscaledDeltaTime;
            if (m_Loop) return;
            if (_time >= m_Clip.length) _playing = false;
        }

        void OnDisable() => _playing = false;
    }
}
