/*
 * Login panel driven by a small state machine. The panel is shown when FrontEndGuiPlay raises
 * LoginButtonClickedEvent, and the back button hides it and raises BackButtonClickedEvent.
 * Submitting the password validates the email and password format. Invalid input shows an error
 * dialog and returns to the prompt, while valid input enters AttemptingLogin. The deferred states
 * are promoted to their final states on the next Update.
 */
using UnityEngine;


namespace Lanviria
{
    // Attached to FrontEndGuiLogin object
    public class FrontEndGuiLogin : MonoBehaviour
    {
        [SerializeField]
        private UIAnchor m_CenterAnchor;

        // Email
        [SerializeField]
        private UIInput m_EmailInput;

        // Password
        [SerializeField]
        private UIInput m_PasswordInput;

        // Login Button
        [SerializeField]
        private UIButton m_LoginButton;

        private static readonly string TAG = typeof(FrontEndGuiLogin).Name;

        /// <summary>
        /// Starts as None, the first enum value, so the first change to Hidden in Start takes
        /// effect.
        /// </summary>
        private State m_State;
        /// <summary>
        /// Filled by the format validators and shown by the failure state.
        /// </summary>
        private string m_MessageString;
        /// <summary>
        /// Created when a login attempt starts; closed on success or on failure.
        /// </summary>
        private GenericGuiLoadingMessage m_GenericGuiLoadingMessage;

        /// <summary>
        /// Each Defer state lasts exactly one frame: Update moves DeferShowingSuccess to
        /// ShowingSuccess and DeferShowingFailure to ShowingFailure.
        /// </summary>
        private enum State
        {
            None,
            Hidden,
            ShowingPrompt,
            AttemptingLogin,
            DeferShowingSuccess,
            ShowingSuccess,
            DeferShowingFailure,
            ShowingFailure,
        }


        public delegate void FrontEndGuiLoginEventHandler<T>(T args_);

        public static event FrontEndGuiLoginEventHandler<System.EventArgs> BackButtonClickedEvent;
        public static event FrontEndGuiLoginEventHandler<System.EventArgs> FrontEndFinishedEvent;

        protected void SafeSendEvent<T>(FrontEndGuiLoginEventHandler<T> event_, T args_)
        {
            if (event_ != null)
            {
                event_(args_);
            }
        }
        //------------------------------------------------------------------------
        #region MONOBEHAVIOUR
        //------------------------------------------------------------------------

        // Called when the object is enabled
        void OnEnable()
        {
            // Paired with the unsubscription in OnDisable, so a disabled panel ignores the play
            // screen's login button.
            FrontEndGuiPlay.LoginButtonClickedEvent += HandleShowEvent;
        }

        // Called when the object is disabled
        void OnDisable()
        {
            FrontEndGuiPlay.LoginButtonClickedEvent -= HandleShowEvent;
        }

        private void HandleShowEvent(System.EventArgs args_)
        {
            ChangeState(State.ShowingPrompt);
        }

        public void OnBackButtonClick(GameObject gob_)
        {
            // The panel is hidden before the event is raised, so listeners see it already closed.
            ChangeState(State.Hidden);

            SafeSendEvent(BackButtonClickedEvent, System.EventArgs.Empty);
        }

        /// <summary>
        /// Moves focus to the password field so that submitting the email leads on to the password.
        /// </summary>
        public void OnEmailSubmit()
        {
            // Let tab move us onwards.
            m_PasswordInput.isSelected = true;
        }

        public void OnPasswordSubmit()
        {
            // Close out the password
            m_PasswordInput.isSelected = false;

            AttemptLogin();
        }

        /// <summary>
        /// Validation short-circuits, so the password is checked only if the email passes, and
        /// m_MessageString holds the message from the first failing check.
        /// </summary>
        public void AttemptLogin()
        {
            // Validate the user/password first
            bool isValid = (Helpers.CheckValidEmailFormat(m_EmailInput.value, out m_MessageString) &&
                            Helpers.CheckValidPasswordFormat(m_PasswordInput.value, out m_MessageString));
            if (!isValid)
            {
                ChangeState(State.ShowingFailure);
                Helpers.Log(TAG + ": Attempt Login " + m_MessageString);
            }
            else
            {
                Helpers.Log(TAG + ": Attempt Login. Email: " + m_EmailInput.value);
                ChangeState(State.AttemptingLogin);
            }
        }

        /// <summary>
        /// Perform any one-time initialization such as defaults here (called before first update)  
        /// </summary>
        void Start()
        {
            ChangeState(State.Hidden);

            // Tab order is email, then password, then the login button.
            m_EmailInput.selectOnTab = m_PasswordInput.gameObject;
            m_PasswordInput.selectOnTab = m_LoginButton.gameObject;
        }

        void Update()
        {
            // Only the two Defer states act here; every other state waits for input or events.
            switch (m_State)
            {
                case State.DeferShowingSuccess:
                    ChangeState(State.ShowingSuccess);
                    break;

                case State.DeferShowingFailure:
                    ChangeState(State.ShowingFailure);
                    break;
            }
        }
        #endregion //MONOBEHAVIOUR

        /// <summary>
        /// Returns false and does nothing when the state is unchanged, so entry actions run only
        /// once per real transition.
        /// </summary>
        private bool ChangeState(State state_)
        {
            if (m_State != state_)
            {
                m_State = state_;

                switch (m_State)
                {
                    case State.Hidden:
                        {
                            Helpers.Log(TAG + ": Changing to Hidden");
                            // NGUITools.SetActive hides the whole centered content, inputs
                            // included.
                            NGUITools.SetActive(m_CenterAnchor.gameObject, false);
                        }
                        break;

                    case State.ShowingPrompt:
                        {
                            Helpers.Log(TAG + ": Changing to ShowingPrompt");
                            NGUITools.SetActive(m_CenterAnchor.gameObject, true);
                        }
                        break;

                    case State.AttemptingLogin:
                        {
                            Helpers.Log(TAG + ": Changing to AttemptingLogin");
                            // Kept so the success or failure state can close it.
                            m_GenericGuiLoadingMessage = GenericGuiLoadingMessage.Create();
                            m_GenericGuiLoadingMessage.Trigger("Logging in..");
                            Helpers.LogError("Direct login is no longer supported");
                        }
                        break;


                    case State.DeferShowingSuccess:
                        {
                            Helpers.Log(TAG + ": Changing to DeferShowingSuccess");
                        }
                        break;

                    case State.ShowingSuccess:
                        {
                            Helpers.Log(TAG + ": Changing to ShowingSuccess");
                            if (m_GenericGuiLoadingMessage != null)
                            {
                                m_GenericGuiLoadingMessage.Close();
                            }

                            // The only place FrontEndFinishedEvent is raised.
                            SafeSendEvent(FrontEndFinishedEvent, System.EventArgs.Empty);
                        }
                        break;

                    case State.DeferShowingFailure:
                        {
                            Helpers.Log(TAG + ": Changing to DeferShowingFailure");
                        }
                        break;

                    case State.ShowingFailure:
                        {
                            Helpers.Log(TAG + ": Changing to ShowingFailure");
                            if (m_GenericGuiLoadingMessage != null)
                            {
                                m_GenericGuiLoadingMessage.Close();
                            }

                            // Shows the validator's message, then moves straight on to
                            // ShowingPrompt, so the panel stays open behind the error dialog and
                            // m_State ends as ShowingPrompt.
                            GenericGuiErrorMessage.Create().Trigger(m_MessageString);
                            ChangeState(State.ShowingPrompt);
                        }
                        break;
                }

                return true;
            }

            return false;
        }
    }
}
