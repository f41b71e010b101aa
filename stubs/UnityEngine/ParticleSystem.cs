// Stand-in for UnityEngine.ParticleSystem: remembers whether it is playing; no particles.
namespace UnityEngine
{
    /// <summary>
    /// Play and Stop only set a playing flag on this system and, by default, on its child systems.
    /// No particles are emitted or simulated, unlike Unity.
    /// </summary>
    public class ParticleSystem : Component
    {
        private bool m_IsPlaying;

        public bool isPlaying { get { return m_IsPlaying; } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            m_IsPlaying = true;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
                    child.m_IsPlaying = true;
            }
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            m_IsPlaying = false;
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
                    child.m_IsPlaying = false;
            }
        }
    }
}
