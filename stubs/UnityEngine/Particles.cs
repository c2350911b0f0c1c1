// Stand-in for Unity's ParticleSystem: state only, no particles; a play lasts `duration` in Time.time unless it loops.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        bool playing, paused;
        float start, pausedAt;
        public float duration { get; set; } = 5;
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float playbackSpeed { get; set; } = 1;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        internal bool emitting = true;

        public bool isPlaying
        {
            get
            {
                if (playing && !paused && !loop && time >= duration) playing = false;
                return playing && !paused;
            }
        }
        public bool isPaused => paused;
        public bool isStopped => !isPlaying && !paused;
        public float time
        {
            get => !playing ? 0 : ((paused ? pausedAt : Time.time) - start) * playbackSpeed;
            set => start = (paused ? pausedAt : Time.time) - value / playbackSpeed;
        }

        public void Play() => Play(true);
        public void Play(bool withChildren) => Each(withChildren, p => { if (p.paused) { p.paused = false; p.start += Time.time - p.pausedAt; } else if (!p.isPlaying) { p.playing = true; p.start = Time.time; } });
        public void Stop() => Stop(true);
        /// <summary>
        /// stopBehavior is ignored, and each system stops at once. In Unity, StopEmitting lets live
        /// particles finish, and StopEmittingAndClear removes them.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => Each(withChildren, p => p.playing = p.paused = false);
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) => Each(withChildren, p => { if (p.isPlaying) { p.paused = true; p.pausedAt = Time.time; } });
        public void Clear() => Clear(true);
        /// <summary>
        /// Does nothing, because no particles are held. Unity removes every live particle here.
        /// </summary>
        public void Clear(bool withChildren) { }

        void Each(bool withChildren, System.Action<ParticleSystem> f)
        {
            if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) f(p);
            else f(this);
        }
        void OnEnable() { if (playOnAwake) Play(false); }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem p) { ps = p; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public bool playOnAwake { get => ps.playOnAwake; set => ps.playOnAwake = value; }
            public float simulationSpeed { get => ps.playbackSpeed; set => ps.playbackSpeed = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem p) { ps = p; }
            public bool enabled { get => ps.emitting; set => ps.emitting = value; }
        }
    }
}
