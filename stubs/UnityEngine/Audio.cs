// Stand-in for Unity's audio pieces (AudioSource, AudioClip, AudioListener, AudioLowPassFilter):
// they hold their settings; nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
    }
}
