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

        // Host-facing record: how many one-shots were asked of this source.
        public int oneShotsPlayed;

        public void PlayOneShot(AudioClip clip)
        {
            oneShotsPlayed++;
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
