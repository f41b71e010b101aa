/*
 * Sets up the front-end screen. Awake enables Main. Start activates the play, login, sign-up and
 * settings panels, starts the front-end music unless it is already playing, and then raises
 * FrontEndLoadedEvent.
 */
using UnityEngine;

using Evsaria;

namespace Lanviria
{
    // Attached to FrontEndGui object
    public class FrontEndGui : MonoBehaviour
    {
        [SerializeField]
        private FrontEndGuiPlay m_FrontEndGuiPlay;

        [SerializeField]
        private FrontEndGuiLogin m_FrontEndGuiLogin;

        [SerializeField]
        private FrontEndGuiSignUp m_FrontEndGuiSignUp;

        [SerializeField]
        private UniversalGuiSettings m_UniversalGuiSettings;



        public delegate void FrontEndGuiEventHandler<T>(T args_);

        /// <summary>
        /// Raised once per Start, after every panel has been activated and the music started.
        /// </summary>
        public static event FrontEndGuiEventHandler<System.EventArgs> FrontEndLoadedEvent;

        protected void SafeSendEvent<T>(FrontEndGuiEventHandler<T> event_, T args_)
        {
            if (event_ != null)
            {
                event_(args_);
            }
        }

        void Awake()
        {
            // Runs in Awake, before any Start, so Main is enabled before the panels begin their
            // own setup.
            Main.instance.enabled = true;
        }

        // Called just before any of the Update methods is called the first time.
        void Start ()
        {
            // Each panel starts its own logic once active; the login panel then hides its content
            // itself.
            m_FrontEndGuiPlay.gameObject.SetActive(true);
            m_FrontEndGuiLogin.gameObject.SetActive(true);
            m_FrontEndGuiSignUp.gameObject.SetActive(true);
            m_UniversalGuiSettings.gameObject.SetActive(true);

            // The check keeps the track from restarting when it is already playing, for example
            // when returning to this screen.
            if(!AudioController.IsPlaying("journey_70s"))
            {
                AudioController.PlayMusic("journey_70s");
            }

            SafeSendEvent(FrontEndLoadedEvent, System.EventArgs.Empty);
        }

    }
}
