// Stand-in for ClockStone's AudioObject: one placed sound. It keeps its audioID, category, volume
// and playback position in real time (music loops; a sound ends after its clip and is destroyed).
using UnityEngine;

public class AudioObject : MonoBehaviour
{
    // Clip lengths in seconds (no clips are loaded here).
    private const float SOUND_CLIP_LENGTH = 1.0f;
    private const float MUSIC_CLIP_LENGTH = 120.0f;

    private string m_AudioID;
    private AudioCategory m_Category;
    private float m_Volume = 1.0f;
    private float m_Delay;
    private float m_AudioTime;
    private float m_ClipLength = SOUND_CLIP_LENGTH;
    private bool m_Loop;
    private bool m_Stopped;
    private float m_FadeOutLeft = -1.0f;
    private float m_LastRealtime;

    internal bool paused;

    public string audioID { get { return m_AudioID; } }

    public float audioTime
    {
        get { return m_AudioTime; }
        set { m_AudioTime = value; }
    }

    public float clipLength { get { return m_ClipLength; } }

    internal bool isPlaying { get { return !m_Stopped && !paused; } }

    internal void Begin(string audioID, AudioCategory category, float volume, float delay, float startTime, bool loop)
    {
        m_AudioID = audioID;
        m_Category = category;
        m_Volume = volume;
        m_Delay = delay;
        m_AudioTime = startTime;
        m_Loop = loop;
        m_ClipLength = loop ? MUSIC_CLIP_LENGTH : SOUND_CLIP_LENGTH;
        m_LastRealtime = Time.realtimeSinceStartup;
    }

    // Volume ramps are not simulated: the sound simply plays on.
    public void FadeIn(float fadeInTime)
    {
    }

    // Stops after fadeOutTime seconds of real time.
    public void FadeOut(float fadeOutTime)
    {
        if (fadeOutTime <= 0.0f)
        {
            Stop();
        }
        else if (!m_Stopped)
        {
            m_FadeOutLeft = fadeOutTime;
        }
    }

    public void Stop()
    {
        if (!m_Stopped)
        {
            m_Stopped = true;
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        float now = Time.realtimeSinceStartup;
        float dt = now - m_LastRealtime;
        m_LastRealtime = now;
        if (m_Stopped || paused)
        {
            return;
        }
        if (m_FadeOutLeft >= 0.0f)
        {
            m_FadeOutLeft -= dt;
            if (m_FadeOutLeft <= 0.0f)
            {
                Stop();
                return;
            }
        }
        if (m_Delay > 0.0f)
        {
            m_Delay -= dt;
            return;
        }
        m_AudioTime += dt;
        if (m_AudioTime >= m_ClipLength)
        {
            if (m_Loop)
            {
                m_AudioTime %= m_ClipLength;
            }
            else
            {
                Stop();
            }
        }
    }
}
