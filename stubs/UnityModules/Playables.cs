// Stand-in for UnityEngine.Playables' PlayableDirector and its assets (UnityEngine.Timeline's
// TimelineAsset), and the UnityEngine.Video asset type: nothing is rendered. A director plays its
// asset for the asset's duration in game time, raising played when it starts and stopped when it
// reaches the end (where a timeline's closing signal would fire); the host hooks those events.
// A director with no asset has a zero-length timeline, which stops on the frame after Play.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0d;
    }

    public sealed class PlayableDirector : Behaviour
    {
        [SerializeField] PlayableAsset m_PlayableAsset;
        [NonSerialized] PlayState _state;
        [NonSerialized] double _time;

        [field: NonSerialized] public event Action<PlayableDirector> played;
        [field: NonSerialized] public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get => m_PlayableAsset; set => m_PlayableAsset = value; }
        public PlayState state => _state;
        public double time { get => _time; set => _time = value; }
        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0d;

        public void Play()
        {
            if (_state == PlayState.Playing) return;
            _state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Stop()
        {
            if (_state != PlayState.Playing) return;
            _state = PlayState.Paused;
            _time = 0d;
            stopped?.Invoke(this);
        }

        void Update()
        {
            if (_state != PlayState.Playing) return;
            _time += Time.deltaTime;
            if (_time >= duration) Stop();
        }
    }
}

namespace UnityEngine.Timeline
{
    public sealed class TimelineAsset : UnityEngine.Playables.PlayableAsset
    {
        public enum DurationMode { BasedOnClips, FixedLength }

        // No tracks or clips here, so a timeline's length is its fixed duration.
        public DurationMode durationMode = DurationMode.FixedLength;
        public double fixedDuration;

        public override double duration => durationMode == DurationMode.FixedLength ? fixedDuration : 0d;
    }
}

namespace UnityEngine.Video
{
    // Imported by the game (StartGameManager.cs) without use; a blank clip asset.
    public sealed class VideoClip : Object { }
}
