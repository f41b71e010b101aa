/*
 * Drives the front-end play screen as a small state machine whose entry actions live in
 * ChangeState. It starts by waiting for platform data, or it shows the prompt at once if the
 * platform is already ready. Static events from Platform, User and the login and sign-up screens
 * move it between showing the prompt, attempting a normal or Facebook login, and reporting success
 * or failure. The login and sign-up buttons hide this screen and raise events for the other
 * screens, while Play and Facebook start a login through Main.instance.user. Success raises
 * FrontEndFinishedEvent, and failure falls straight back to the prompt.
 */
using System;
using UnityEngine;

namespace Lanviria
{
    public class FrontEndGuiPlay : MonoBehaviour
    {
        //
        // Delegates and Events
        //
        public delegate void FrontEndGuiPlayEventHandler<T>(T args_);
        /// <summary>
        /// Static events, so listeners subscribe without a reference to this component; all three
        /// are raised with EventArgs.Empty.
        /// </summary>
        public static event FrontEndGuiPlayEventHandler<EventArgs> LoginButtonClickedEvent;
        public static event FrontEndGuiPlayEventHandler<EventArgs> SignUpButtonClickedEvent;
        public static event FrontEndGuiPlayEventHandler<EventArgs> FrontEndFinishedEvent;

        //
        // Enums
        //
        private enum State
        {
            /// <summary>
            /// None is the field's default, so the first ChangeState from Start always counts as a
            /// change and runs its entry actions.
            /// </summary>
            None,
            Hidden,
            WaitingForPlatformData,
            ShowingPrompt,
            AttemptingLogin,
            AttemptingLoginWithFacebook,
            ShowingSuccess,
            ShowingFailure
        }

        //
        // Fields
        //
        private static readonly string TAG = typeof(FrontEndGuiPlay).Name;

        private State m_State;

        [SerializeField]
        private UIAnchor m_CenterAnchor;


        private GenericGuiLoadingMessage m_GenericGuiLoadingMessage;

        /// <summary>
        /// Shown or hidden in every Update according to Main.instance.isDebugLoginZoneOn.
        /// </summary>
        [SerializeField] private GameObject m_DebugZoneGob;
        [SerializeField]
        private UIButton m_PlayButton;
        [SerializeField]
        private UIButton m_FbButton;

        //
        // Properties
        //
        public GameObject debugZoneGob { get { return m_DebugZoneGob; } }


        //
        // Base methods
        //
        protected void SafeSendEvent<T>(FrontEndGuiPlayEventHandler<T> event_, T args_)
        {
            // Checking for null skips invoking an event that has no subscribers, which would
            // otherwise throw.
            if (event_ != null) event_(args_);
        }

        private void OnEnable()
        {
            // These subscriptions mirror the ones removed in OnDisable, so a disabled screen stops
            // reacting to platform, login and back-button events. Each handler only requests a
            // state.
            Platform.DataLoadedEvent += HandlePlatformDataLoadedEvent;

            FrontEndGuiLogin.BackButtonClickedEvent += HandleShowEvent;

            FrontEndGuiSignUp.BackButtonClickedEvent += HandleShowEvent;

            User.LoggedInEvent += HandleUserLoggedInEvent;

            User.LogInFailedEvent += HandleUserLogInFailedEvent;

            User.FbLogInFailedEvent += HandleUserFacebookLogInFailed;
        }

        private void OnDisable()
        {
            Platform.DataLoadedEvent -= HandlePlatformDataLoadedEvent;

            FrontEndGuiLogin.BackButtonClickedEvent -= HandleShowEvent;

            FrontEndGuiSignUp.BackButtonClickedEvent -= HandleShowEvent;

            User.LoggedInEvent -= HandleUserLoggedInEvent;

            User.LogInFailedEvent -= HandleUserLogInFailedEvent;

            User.FbLogInFailedEvent -= HandleUserFacebookLogInFailed;
        }

        private void HandlePlatformDataLoadedEvent(EventArgs args_)
        {
            // If Start already chose ShowingPrompt, ChangeState returns false and the prompt's
            // entry actions are not repeated.
            ChangeState(State.ShowingPrompt);
        }

        /// <summary>
        /// Raised by the back button of either the login or the sign-up screen, bringing this
        /// screen back from Hidden.
        /// </summary>
        private void HandleShowEvent(EventArgs args_)
        {
            ChangeState(State.ShowingPrompt);
        }

        /// <summary>
        /// A Facebook login failure takes the same path as a normal login failure.
        /// </summary>
        private void HandleUserFacebookLogInFailed(EventArgsUser args_)
        {
            ChangeState(State.ShowingFailure);
        }
        private void HandleUserLoggedInEvent(EventArgs args_)
        {
            ChangeState(State.ShowingSuccess);
        }

        private void HandleUserLogInFailedEvent(EventArgs args_)
        {
            ChangeState(State.ShowingFailure);
        }

        //
        // NGUI methods
        //
        public void OnPlayButtonClick(GameObject gob_)
        {
            // Entering AttemptingLogin calls Main.instance.user.LogIn. A second click while
            // already in that state is ignored by ChangeState, so LogIn is not called twice.
            ChangeState(State.AttemptingLogin);
        }

        public void OnFacebookButtonClick(GameObject gob_)
        {
            ChangeState(State.AttemptingLoginWithFacebook);
        }

        public void OnLoginButtonClick(GameObject gob_)
        {
            // Hides this screen before raising LoginButtonClickedEvent; the login screen's
            // back-button event later brings it back through HandleShowEvent.
            ChangeState(State.Hidden);
            SafeSendEvent(LoginButtonClickedEvent, System.EventArgs.Empty);
        }

        public void OnSignUpButtonClick(GameObject gob_)
        {
            // FrontEndGuiSignUp subscribes to this event and shows its own prompt once this screen
            // is hidden.
            ChangeState(State.Hidden);
            SafeSendEvent(SignUpButtonClickedEvent, System.EventArgs.Empty);
        }


        //
        // Methods
        //

        private void Start()
        {
            // Checking isReady directly covers data that loaded before this component started;
            // otherwise the screen waits for DataLoadedEvent.
            if (Platform.instance.isReady)
            {
                ChangeState(State.ShowingPrompt);
            }
            else
            {
                ChangeState(State.WaitingForPlatformData);
            }
        }

        private void Update()
        {
            // This runs every frame, so the debug zone follows the flag as soon as it changes.
            if (Main.instance.isDebugLoginZoneOn)
            {
                m_DebugZoneGob.SetActive(true);
            }
            else
            {
                m_DebugZoneGob.SetActive(false);
            }
        }

        /// <summary>
        /// Entry actions run only when the state actually changes. Requesting the current state
        /// does nothing and returns false, and a real transition returns true.
        /// </summary>
        private bool ChangeState(State state_)
        {
            if (m_State != state_)
            {
                // Change state
                m_State = state_;

                // Take action based on state (entering state)
                switch (m_State)
                {
                    case State.WaitingForPlatformData:
                        Helpers.Log(TAG + ": Changing to WaitingForPlatformData");

                        // Turn on the processing gui
                        NGUITools.SetActive(m_CenterAnchor.gameObject, true);

                        // Turn off our operating gui
                        NGUITools.SetActive(m_PlayButton.gameObject, false);
                        NGUITools.SetActive(m_FbButton.gameObject, false);
                        break;

                    case State.Hidden:
                        Helpers.Log(TAG + ": Changing to Hidden");

                        // Turn off our gui
                        NGUITools.SetActive(m_CenterAnchor.gameObject, false);
                        break;

                    case State.ShowingPrompt:
                        Helpers.Log(TAG + ": Changing to ShowingPrompt");

                        // Turn on the processing gui
                        NGUITools.SetActive(m_CenterAnchor.gameObject, true);

                        // Turn on our operating gui
                        NGUITools.SetActive(m_PlayButton.gameObject, true);
                        // Plays the play button's intro effect each time the prompt is entered.
                        PresentationEffect.TriggerAll(m_PlayButton.gameObject, "IntroPlayButton");
                        // The Facebook button is offered only when the user has no Baas session
                        // token; with one, only Play is shown.
                        if (Main.instance.user.hasBaasSessionToken)
                        {
                            NGUITools.SetActive(m_FbButton.gameObject, false);
                        }
                        else
                        {
                            NGUITools.SetActive(m_FbButton.gameObject, true);
                            PresentationEffect.TriggerAll(m_FbButton.gameObject, "IntroFbButton");
                        }
                        break;

                    case State.AttemptingLogin:
                        Helpers.Log(TAG + ": Changing to AttemptingLogin");

                        // The GUI is not changed here, so the prompt stays visible while the login
                        // runs.
                        Main.instance.user.LogIn();

                        break;

                    case State.AttemptingLoginWithFacebook:
                        Helpers.Log(TAG + ": Changing to AttemptingLoginWithFacebook");

                        // A failure reported through User.FbLogInFailedEvent returns the screen to
                        // the prompt by way of ShowingFailure.
                        Main.instance.user.LogInWithFacebook();

                        break;

                    case State.ShowingSuccess:
                        Helpers.Log(TAG + ": Changing to ShowingSuccess");

                        // Send the event
                        SafeSendEvent(FrontEndFinishedEvent, System.EventArgs.Empty);

                        break;

                    case State.ShowingFailure:
                        Helpers.Log(TAG + ": Changing to ShowingFailure");

                        // Failure shows nothing of its own and at once re-enters ShowingPrompt
                        // through a nested ChangeState, which replays the buttons and intro
                        // effects. For example, LogInFailedEvent during AttemptingLogin goes to
                        // ShowingFailure and then ShowingPrompt, and the outer call still returns
                        // true.
                        ChangeState(State.ShowingPrompt);


                        break;
                }

                return true;
            }

            return false;
        }
    }
}
