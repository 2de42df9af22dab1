// Stand-in for UnityEngine's ParticleSystem. Particles are not simulated one by one: a playing
// system emits (while its emission is enabled) from startDelay for duration seconds of game time,
// and what it emitted lives startLifetime seconds more; a system with live particles holds one
// representative particle. When a non-looping system has finished and its particles are gone it
// stops and does its stop action (Disable, Destroy, or Callback: OnParticleSystemStopped on the
// object's scripts). It plays when its object becomes active (playOnAwake) and stops and clears
// when the object goes inactive. Unlike Unity's, this one is a Behaviour so the frame loop runs it.
// A blank system has Unity's default timings and plays once (an asset may set the fields).
using System;
using System.Reflection;

namespace UnityEngine
{
    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }

    public sealed class ParticleSystem : Behaviour
    {
        public struct Particle
        {
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] float m_Constant;
            public MinMaxCurve(float constant) { m_Constant = constant; }
            public float constantMax { get => m_Constant; set => m_Constant = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public float duration => system.m_Duration;
            public MinMaxCurve startDelay { get => system.m_StartDelay; set => system.m_StartDelay = value; }
            public MinMaxCurve startLifetime { get => system.m_StartLifetime; set => system.m_StartLifetime = value; }
            public ParticleSystemStopAction stopAction { get => system.m_StopAction; set => system.m_StopAction = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get => system.m_EmissionEnabled; set => system.m_EmissionEnabled = value; }
        }

        [SerializeField] float m_Duration = 5f;
        [SerializeField] bool m_Looping;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] MinMaxCurve m_StartDelay = 0f;
        [SerializeField] MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] ParticleSystemStopAction m_StopAction;
        [SerializeField] bool m_EmissionEnabled = true;

        [NonSerialized] bool _playing;
        [NonSerialized] float _time;
        [NonSerialized] float _lastEmit;
        [NonSerialized] bool _hasParticles;
        [NonSerialized] Particle _particle;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => _playing;
        public int particleCount => _hasParticles ? 1 : 0;

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
            {
                if (ps._playing || !ps.gameObject.activeInHierarchy) continue;
                ps._playing = true;
                ps._time = 0f;
            }
        }

        public void Clear()
        {
            foreach (var ps in Systems(true)) ps._hasParticles = false;
        }

        public bool IsAlive(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren))
                if (ps._playing || ps._hasParticles) return true;
            return false;
        }

        public int GetParticles(Particle[] particles)
        {
            if (!_hasParticles || particles == null || particles.Length == 0) return 0;
            particles[0] = _particle;
            return 1;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            if (_hasParticles && particles != null && size > 0) _particle = particles[0];
        }

        ParticleSystem[] Systems(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        void OnEnable()
        {
            if (m_PlayOnAwake) Play(false);
        }

        void OnDisable()
        {
            _playing = false;
            _hasParticles = false;
        }

        void Update()
        {
            if (!_playing && !_hasParticles) return;
            _time += Time.deltaTime;
            float delay = m_StartDelay.constantMax;
            bool emitting = _playing && _time >= delay && (m_Looping || _time < delay + m_Duration);
            if (emitting && m_EmissionEnabled)
            {
                if (!_hasParticles) _particle = new Particle();
                _hasParticles = true;
                _lastEmit = _time;
            }
            if (_hasParticles && _time - _lastEmit >= m_StartLifetime.constantMax) _hasParticles = false;
            if (_playing && !m_Looping && _time >= delay + m_Duration && !_hasParticles)
            {
                _playing = false;
                Stopped();
            }
        }

        void Stopped()
        {
            switch (m_StopAction)
            {
                case ParticleSystemStopAction.Disable:
                    gameObject.SetActive(false);
                    break;
                case ParticleSystemStopAction.Destroy:
                    Destroy(gameObject);
                    break;
                case ParticleSystemStopAction.Callback:
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    foreach (var mb in GetComponents<MonoBehaviour>())
                    {
                        var m = mb.GetType().GetMethod("OnParticleSystemStopped", flags, null, Type.EmptyTypes, null);
                        if (m == null) continue;
                        try { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null); }
                        catch (Exception e) { Debug.LogException(e); }
                    }
                    break;
            }
        }
    }
}
