// Stand-in for the Unity engine: ParticleSystem that only tracks whether it plays; no particles exist.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool _loop = true;

        /// <summary>Settings view, writing through to its system, as Unity's module structs do.</summary>
        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }

            public bool loop { get { return _system._loop; } set { _system._loop = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public bool isPlaying { get; private set; }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Clear() { }
        /// <summary>Alive while playing; false after Stop.</summary>
        public bool IsAlive() { return isPlaying; }
    }
}
