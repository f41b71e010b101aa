/*
 * Runs the sign-up screen as a state machine that starts hidden and is shown when FrontEndGuiPlay
 * raises SignUpButtonClickedEvent. Pressing Enter in the email and username fields moves focus
 * onward, and Enter in the password field validates all three inputs. A validation failure stores
 * the message and, on a later Update, shows it in a GenericGuiErrorMessage before returning to the
 * prompt. Valid input enters AttemptingSignUp, which opens a loading message. The back button
 * hides the screen and raises BackButtonClickedEvent, which FrontEndGuiPlay uses to show its own
 * prompt.
 */
using System;
using UnityEngine;

namespace Lanviria
{
    public class FrontEndGuiSignUp : MonoBehaviour
    {
        //
        // Delegates and Events
        //
        public delegate void FrontEndGuiSignupEventHandler<T>(T args_);
        /// <summary>
        /// Static events raised with EventArgs.Empty; FrontEndFinishedEvent is raised on entering
        /// ShowingSuccess.
        /// </summary>
        public static event FrontEndGuiSignupEventHandler<EventArgs> BackButtonClickedEvent;
        public static event FrontEndGuiSignupEventHandler<EventArgs> FrontEndFinishedEvent;

        //
        // Enums
        //
        private enum State
        {
            /// <summary>
            /// None is the field's default, so the Hidden request in Start always runs its entry
            /// action.
            /// </summary>
            None,
            Hidden,
            ShowingPrompt,
            AttemptingSignUp,
            /// <summary>
            /// The Defer states are entered first and advanced by the next Update call, not within
            /// the same call stack that requested them.
            /// </summary>
            DeferUpdateCredentials,
            AttemptingUpdateCredentials,
            DeferShowingSuccess,
            ShowingSuccess,
            DeferShowingFailure,
            ShowingFailure
        }

        //
        // Fields
        //
        private static readonly string TAG = typeof(FrontEndGuiSignUp).Name;

        // State
        private State m_State;

        [SerializeField]
        private UIAnchor m_CenterAnchor;

        [SerializeField]
        private UIInput m_EmailInput;

        [SerializeField]
        private UIInput m_UsernameInput;

        [SerializeField]
        private UIInput m_PasswordInput;

        [SerializeField]
        private UIButton m_SignUpButton;

        /// <summary>
        /// Written by each validator that runs, since they fill it through out parameters; after a
        /// failure it holds the failing check's message, which ShowingFailure displays.
        /// </summary>
        private string m_MessageString;

        /// <summary>
        /// Created on entering AttemptingSignUp and closed, if it exists, on entering
        /// ShowingSuccess or ShowingFailure.
        /// </summary>
        private GenericGuiLoadingMessage m_GenericGuiLoadingMessage;


        //
        // Base methods
        //
        protected void SafeSendEvent<T>(FrontEndGuiSignupEventHandler<T> event_, T args_)
        {
            // The null check skips raising an event that has no subscribers.
            if (event_ != null) event_(args_);
        }

        private void OnEnable()
        {
            // Only the show request is subscribed here; OnDisable removes it, so a disabled screen
            // ignores the play screen's sign-up button.
            FrontEndGuiPlay.SignUpButtonClickedEvent += HandleShowEvent;
        }

        private void OnDisable()
        {
            FrontEndGuiPlay.SignUpButtonClickedEvent -= HandleShowEvent;
        }

        private void HandleShowEvent(EventArgs args_)
        {
            ChangeState(State.ShowingPrompt);

        }

        //
        // NGUI methods
        //
        public void OnBackButtonClick(GameObject gob_)
        {
            // Hides this screen before raising the event, so FrontEndGuiPlay, which listens for
            // it, can show its own prompt again.
            ChangeState(State.Hidden);

            SafeSendEvent(BackButtonClickedEvent, System.EventArgs.Empty);
        }

        public void OnEmailSubmit()
        {
            // Pressing Enter moves focus from field to field: email, then username, then password.
            m_UsernameInput.isSelected = true;
        }

        public void OnUsernameSubmit()
        {
            m_PasswordInput.isSelected = true;
        }

        public void OnPasswordSubmit()
        {
            // Submitting the password field drops its focus and then starts validation.
            m_PasswordInput.isSelected = false;
            AttemptSignUp();
        }

        //
        // Methods
        //
        public void AttemptSignUp()
        {
            // Check with User to see if login is valid, return an error message if not
            bool isProper = Helpers.CheckValidEmailFormat(m_EmailInput.value, out m_MessageString)
                         && Helpers.CheckValidUsernameFormat(m_UsernameInput.value, out m_MessageString)
                         && Helpers.CheckValidPasswordFormat(m_PasswordInput.value, out m_MessageString);

            // Display the error message and return out if not
            if (!isProper)
            {
                // The && chain stops at the first failing check, so a bad email skips the username
                // and password checks and its message is kept. The failure goes through
                // DeferShowingFailure, so the error appears on the next Update rather than inside
                // this input callback.
                ChangeState(State.DeferShowingFailure);

                Helpers.Log(TAG + ": Attempt Sign Up " + m_MessageString);

                return;
            }

            // Otherwise attempt the signup
            Helpers.Log(TAG + ": Attempt Sign Up. Email: " + m_EmailInput.value +
              ", Username: " + m_UsernameInput.value);

            // Only valid input reaches AttemptingSignUp; a repeat request while already in that
            // state is ignored by ChangeState.
            ChangeState(State.AttemptingSignUp);
        }

        private void Start()
        {
            // Starting Hidden keeps the screen off until SignUpButtonClickedEvent arrives.
            ChangeState(State.Hidden);

            // Chain our tab navigation
            m_EmailInput.selectOnTab = m_UsernameInput.gameObject;
            // Tab goes from email to username to password to the sign-up button, matching the
            // Enter chain of the submit handlers.
            m_UsernameInput.selectOnTab = m_PasswordInput.gameObject;
            m_PasswordInput.selectOnTab = m_SignUpButton.gameObject;
        }

        private void Update()
        {
            // 
            // Are we waiting for an action to complete before we change state?
            //
            switch (m_State)
            {
                // Each Defer state advances to its target on the Update after it was entered, so
                // the follow-up runs outside the caller that asked for it; every other state is
                // left alone here.
                case State.DeferUpdateCredentials:
                    ChangeState(State.AttemptingUpdateCredentials);
                    break;

                case State.DeferShowingSuccess:
                    ChangeState(State.ShowingSuccess);
                    break;

                case State.DeferShowingFailure:
                    ChangeState(State.ShowingFailure);
                    break;
            }
        }

        /// <summary>
        /// Entry actions run only on a real change; a request for the current state returns false.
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
                    case State.Hidden:
                        Helpers.Log(TAG + ": Changing to Hidden");

                        // Turn off our gui
                        NGUITools.SetActive(m_CenterAnchor.gameObject, false);
                        break;

                    case State.ShowingPrompt:
                        Helpers.Log(TAG + ": Changing to ShowingPrompt");

                        // Turn on teh processing gui
                        NGUITools.SetActive(m_CenterAnchor.gameObject, true);

                        break;

                    case State.AttemptingSignUp:
                        Helpers.Log(TAG + ": Changing to AttemptingSignUp");

                        // Opens a loading message, which ShowingSuccess or ShowingFailure closes
                        // if it was created.
                        m_GenericGuiLoadingMessage = GenericGuiLoadingMessage.Create();
                        m_GenericGuiLoadingMessage.Trigger("Signing up...");

                        Helpers.LogError("Direct Signup is no longer supported");

                        break;

                    case State.DeferUpdateCredentials:
                        Helpers.Log(TAG + ": Changing to DeferUpdateCredentials");

                        break;

                    case State.AttemptingUpdateCredentials:
                        Helpers.Log(TAG + ": Changing to AttemptingUpdateCredentials");

                        Helpers.LogError("Direct Signup is no longer supported");

                        break;
                    case State.DeferShowingSuccess:
                        Helpers.Log(TAG + ": Changing to DeferShowingSuccess");
                        break;

                    case State.ShowingSuccess:
                        Helpers.Log(TAG + ": Changing to ShowingSuccess");

                        // The null check covers reaching this state before any loading message was
                        // created.
                        if (m_GenericGuiLoadingMessage != null)
                        {
                            m_GenericGuiLoadingMessage.Close();
                        }

                        // Send the event
                        SafeSendEvent(FrontEndFinishedEvent, System.EventArgs.Empty);

                        break;

                    case State.DeferShowingFailure:
                        Helpers.Log(TAG + ": Changing to DeferShowingFailure");

                        break;

                    case State.ShowingFailure:
                        Helpers.Log(TAG + ": Changing to ShowingFailure");

                        if (m_GenericGuiLoadingMessage != null)
                        {
                            m_GenericGuiLoadingMessage.Close();
                        }

                        // Shows the failed validator's message in a new error pop-up with the
                        // default cancel style and no callback; the pop-up destroys itself when
                        // dismissed.
                        GenericGuiErrorMessage.Create().Trigger(m_MessageString);

                        // Returns straight to the prompt through a nested ChangeState, so the
                        // final state is ShowingPrompt while the error pop-up stays on screen.
                        ChangeState(State.ShowingPrompt);
                        break;
                }

                return true;
            }

            return false;
        }
    }
}
