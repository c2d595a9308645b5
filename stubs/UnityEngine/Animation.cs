// Stand-in for the Unity engine: Animator (triggered states play out over a few frames) and ParticleSystem (play state only).
using System;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; }
        public float normalizedTime { get; }

        internal AnimatorStateInfo(int shortNameHash, float normalizedTime)
        {
            this.shortNameHash = shortNameHash;
            this.normalizedTime = normalizedTime;
        }
    }

    /// <summary>SetTrigger(hash) enters the state of that name hash; its normalizedTime runs from 0 to 1 over 10 frames (scaled time).</summary>
    public class Animator : Behaviour
    {
        const int StateFrames = 10;
        readonly Action tick;
        int state;
        float elapsed, duration;

        public Animator() => tick = Tick;

        /// <summary>FNV-1a: stable across runs.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return unchecked((int)h);
        }

        /// <summary>
        /// SetBool does nothing in this stub, unlike Unity, which sets the bool parameter with that
        /// hash on the controller.
        /// </summary>
        public void SetBool(int id, bool value) { }

        public void SetTrigger(int id)
        {
            state = id;
            elapsed = 0;
            duration = StateFrames * EngineHost.frameTime;
            EngineHost.RemoveTicker(tick);
            EngineHost.AddTicker(tick);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(state, duration <= 0 ? 0 : Mathf.Min(1, elapsed / duration));

        void Tick()
        {
            elapsed += Time.deltaTime;
            if (destroyed || elapsed >= duration * 0.9999f)
            {
                elapsed = duration;
                EngineHost.RemoveTicker(tick);
            }
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        bool _playOnAwake = true;
        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public bool playOnAwake { get => system._playOnAwake; set => system._playOnAwake = value; }
        }

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren)) ps.isPlaying = true;
        }

        /// <summary>
        /// Both stop behaviours only clear isPlaying here, unlike Unity, where StopEmittingAndClear
        /// also removes the particles already alive.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Targets(withChildren)) ps.isPlaying = false;
        }

        ParticleSystem[] Targets(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
