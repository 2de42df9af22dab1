// Stand-in for UnityEngine.Playables' PlayableDirector and its assets (UnityEngine.Timeline's
// TimelineAsset), and the UnityEngine.Video asset type: nothing is rendered. A director plays its
// asset for the asset's duration in game time and raises stopped when it reaches the end (where a
// timeline's closing signal would fire); the host hooks that event.
// A director with no asset has a zero-length timeline, which stops on the frame after Play.
using System;

namespace UnityEngine.Playables
{
    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0d;
    }

    public sealed class PlayableDirector : Behaviour
    {
        [SerializeField] PlayableAsset m_PlayableAsset;
        [NonSerialized] bool _playing;
        [NonSerialized] double _time;

        [field: NonSerialized] public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get => m_PlayableAsset; set => m_PlayableAsset = value; }

        public void Play()
        {
            if (_playing) return;
            _playing = true;
            _time = 0d;
        }

        void Update()
        {
            if (!_playing) return;
            _time += Time.deltaTime;
            if (_time < (m_PlayableAsset != null ? m_PlayableAsset.duration : 0d)) return;
            _playing = false;
            stopped?.Invoke(this);
        }
    }
}

namespace UnityEngine.Timeline
{
    public sealed class TimelineAsset : UnityEngine.Playables.PlayableAsset
    {
        // No tracks or clips here, so a timeline's length is its fixed duration.
        public double fixedDuration;

        public override double duration => fixedDuration;
    }
}

namespace UnityEngine.Video
{
    // Imported by the game (StartGameManager.cs) without use; a blank clip asset.
    public sealed class VideoClip : Object { }
}
