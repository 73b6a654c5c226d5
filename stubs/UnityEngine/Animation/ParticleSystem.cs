// Stand-in for the Unity engine's UnityEngine.ParticleSystem, written for this project from its
// callers in src/. Records the play state and the number of particles emitted; nothing is simulated,
// so a stopped system is stopped at once rather than when its last particle dies.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        private bool _playing;

        public bool isPlaying => _playing;

        /// <summary>Particles emitted (by Emit) since the last clear.</summary>
        public int particleCount { get; private set; }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Affected(withChildren)) system._playing = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Affected(withChildren))
            {
                system._playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) system.particleCount = 0;
            }
        }

        public void Emit(int count) => particleCount += count;

        private ParticleSystem[] Affected(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}
