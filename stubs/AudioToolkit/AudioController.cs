// Stand-in for ClockStone's AudioController and AudioCategory: Play*/Stop*/Pause* place and steer
// AudioObjects in the scene (no sound is made); it remembers the current music and the category
// volumes. The instance persists across level loads, as the game's music does.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioCategory
{
    public string Name;
    public float Volume = 1.0f;

    public AudioCategory()
    {
    }

    public AudioCategory(string name)
    {
        Name = name;
    }
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    private const string MUSIC_CATEGORY = "Music";
    private const string SFX_CATEGORY = "SFX";

    public AudioCategory[] AudioCategories = new AudioCategory[] { new AudioCategory(MUSIC_CATEGORY), new AudioCategory(SFX_CATEGORY) };

    private static AudioObject s_CurrentMusic;
    private static readonly List<AudioObject> s_AudioObjects = new List<AudioObject>();

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    public static AudioObject Play(string audioID)
    {
        return Play(audioID, 1.0f, 0.0f, 0.0f);
    }

    public static AudioObject Play(string audioID, float volume, float delay, float startTime)
    {
        // Every Play goes to the SFX category whatever the audio ID. In ClockStone, an item's
        // category comes from the controller's configured categories, so its volume follows that
        // category.
        return Place(audioID, SFX_CATEGORY, volume, delay, startTime, false);
    }

    // Replaces the current music.
    public static AudioObject PlayMusic(string audioID)
    {
        AudioObject previous = GetCurrentMusic();
        if (previous != null)
        {
            previous.Stop();
        }
        s_CurrentMusic = Place(audioID, MUSIC_CATEGORY, 1.0f, 0.0f, 0.0f, true);
        return s_CurrentMusic;
    }

    public static AudioObject GetCurrentMusic()
    {
        return s_CurrentMusic != null ? s_CurrentMusic : null;
    }

    public static void StopMusic()
    {
        StopMusic(0.0f);
    }

    public static void StopMusic(float fadeOut)
    {
        AudioObject music = GetCurrentMusic();
        if (music != null)
        {
            music.FadeOut(fadeOut);
        }
    }

    /// <summary>
    /// The fadeOut argument is ignored, so the music pauses at once; ClockStone's PauseMusic fades
    /// it out over that many seconds first.
    /// </summary>
    public static void PauseMusic(float fadeOut)
    {
        AudioObject music = GetCurrentMusic();
        if (music != null)
        {
            music.paused = true;
        }
    }

    /// <summary>
    /// The fadeIn argument is ignored, so the music resumes at full volume at once, where
    /// ClockStone's UnpauseMusic fades it back in.
    /// </summary>
    public static void UnpauseMusic(float fadeIn)
    {
        AudioObject music = GetCurrentMusic();
        if (music != null)
        {
            music.paused = false;
        }
    }

    public static bool IsPlaying(string audioID)
    {
        s_AudioObjects.RemoveAll(o => o == null);
        foreach (AudioObject audioObject in s_AudioObjects)
        {
            if (audioObject.audioID == audioID && audioObject.isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        AudioCategory category = Instance.FindCategory(name);
        if (category != null)
        {
            category.Volume = volume;
        }
        else
        {
            Debug.LogWarning("AudioController: no audio category " + name);
        }
    }

    private AudioCategory FindCategory(string name)
    {
        foreach (AudioCategory category in AudioCategories)
        {
            if (category != null && category.Name == name)
            {
                return category;
            }
        }
        return null;
    }

    // A new GameObject under the controller, carrying an AudioSource and the AudioObject.
    private static AudioObject Place(string audioID, string categoryName, float volume, float delay, float startTime, bool isMusic)
    {
        AudioController controller = Instance;
        var gob = new GameObject("AudioObject " + audioID);
        gob.transform.parent = controller.transform;
        gob.AddComponent<AudioSource>();
        if (isMusic)
        {
            gob.AddComponent<AudioLowPassFilter>().enabled = false;
        }
        AudioObject audioObject = gob.AddComponent<AudioObject>();
        audioObject.Begin(audioID, controller.FindCategory(categoryName), volume, delay, startTime, isMusic);
        s_AudioObjects.RemoveAll(o => o == null);
        s_AudioObjects.Add(audioObject);
        return audioObject;
    }
}
