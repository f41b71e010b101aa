/*
 * Plays the AudioSource's own clip as a one-shot on the 3D collision phases enabled by the three
 * public flags. Contacts from 2D physics do not reach these handlers.
 */
using UnityEngine;

public class PlayCollisionSound : MonoBehaviour
{
    public bool m_OnCollisionEnter = true;
    public bool m_OnCollisionStay = false;
    public bool m_OnCollisionExit = false;

    //==========================================
    // UNITY ON COLLISION ENTER
    //==========================================
    void OnCollisionEnter(Collision collision_)
    {
        if (m_OnCollisionEnter)
            audio.PlayOneShot(audio.clip);
    }

    //==========================================
    // UNITY ON COLLISION STAY
    //==========================================
    void OnCollisionStay(Collision collision_)
    {
        // Stay fires on every physics step while contact lasts, so this flag replays the clip each
        // step and the one-shots overlap.
        if (m_OnCollisionStay)
            audio.PlayOneShot(audio.clip);
    }

    //==========================================
    // UNITY ON COLLISION EXIT
    //==========================================
    void OnCollisionExit(Collision collision_)
    {
        if (m_OnCollisionExit)
            audio.PlayOneShot(audio.clip); ;
    }
}
