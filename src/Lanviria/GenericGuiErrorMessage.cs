/*
 * A pop-up error message that is created from a prefab, shown with a message, and destroyed when
 * one of its buttons is clicked. Create instantiates Prefabs/Gui/GenericGuiErrorMessage from
 * Resources, keeps it across scene loads and starts it hidden. Trigger then stores the text, the
 * optional callback and data, and the style, and switches to Showing, which turns on the panel and
 * enables either the cancel or the retry button set. Clicking either button calls the callback
 * with its data and then destroys the object.
 */
using System;
using UnityEngine;

namespace Lanviria
{
    public class GenericGuiErrorMessage : MonoBehaviour
    {
        //
        // Enums
        //
        public enum Style
        {
            /// <summary>
            /// Chooses which button and background Populate enables; Trigger uses CancelButton
            /// unless told otherwise.
            /// </summary>
            CancelButton,
            RetryButton
        }

        private enum State
        {
            /// <summary>
            /// None is the field's default, so the Hidden change made by Create always runs its
            /// entry action.
            /// </summary>
            None,
            Hidden,
            Showing,
            Closing
        }

        //
        // Fields
        //
        private static readonly string TAG = typeof(GenericGuiErrorMessage).Name;

        private State m_State;

        private Style m_Style;

        [SerializeField]
        private UIAnchor m_CenterAnchor;

        // UI
        [SerializeField]
        private UILabel m_MessageLabel;

        // Cancel style items
        [SerializeField]
        private UIButton m_CancelButton;

        [SerializeField]
        private UISprite m_CancelStyleBackgroundSprite;

        // Retry style items
        [SerializeField]
        private UIButton m_RetryButton;

        [SerializeField]
        private UISprite m_RetryStyleBackgroundSprite;

        /// <summary>
        /// Set by Trigger and called with m_CallbackData by either button before the pop-up closes;
        /// it may be null.
        /// </summary>
        private Action<object> m_Callback;
        private object m_CallbackData;

        //
        // Static methods
        //
        public static GenericGuiErrorMessage Create()
        {
            // Stays null, and is returned as null, if the resource does not load as a GameObject.
            GenericGuiErrorMessage genericGuiErrorMessage = null;

            GameObject gob = Instantiate(Resources.Load("Prefabs/Gui/GenericGuiErrorMessage")) as GameObject;
            if (gob != null)
            {
                genericGuiErrorMessage = gob.GetComponent<GenericGuiErrorMessage>();

                // DontDestroyOnLoad keeps the pop-up alive across scene loads; within this class
                // it is removed only by Destroy in Closing.
                DontDestroyOnLoad(gob);

                // Hides the panel at once, so nothing shows until Trigger is called.
                genericGuiErrorMessage.ChangeState(State.Hidden);
            }

            return genericGuiErrorMessage;
        }

        //
        // Methods
        //
        public void Trigger(string message_)
        {
            // The short form passes no callback and no data and uses the default CancelButton
            // style.
            Trigger(message_, null, null);
        }

        public void Trigger(string message_, Action<object> callback_, object callbackData_, Style style_ = Style.CancelButton)
        {
            // Every field is stored before Showing is entered, because that state's Populate reads
            // m_Style. Calling Trigger again while already Showing updates the text and callback,
            // but ChangeState does nothing, so the style and animations are not reapplied.
            Helpers.Log(TAG + ": showing '" + message_ + "'");

            // Supply our message
            m_MessageLabel.text = message_;

            // Link the callback
            m_Callback = callback_;

            // Link the callback data
            m_CallbackData = callbackData_;

            // Supply our style
            m_Style = style_;

            // Change state
            ChangeState(State.Showing);
        }

        /// <summary>
        /// Replaces only the label text; style, callback and state are unchanged, so it can update
        /// a pop-up that is already showing.
        /// </summary>
        public void ChangeMessage(string message_)
        {
            // Supply our message
            m_MessageLabel.text = message_;
        }

        //
        // NGUI methods
        //
        public void OnCancelButtonClick(GameObject gob_)
        {
            // The callback runs first and the pop-up then closes; the retry handler behaves the
            // same way, and the style only decides which of the two buttons is visible.
            if (m_Callback != null)
            {
                m_Callback(m_CallbackData);
            }

            ChangeState(State.Closing);
        }

        public void OnRetryButtonClick(GameObject gob_)
        {
            if (m_Callback != null)
            {
                m_Callback(m_CallbackData);
            }

            ChangeState(State.Closing);
        }

        private void Populate()
        {
            // Each style enables its own button and background, disables the other pair, and plays
            // a style-specific intro after the general one from Showing.
            switch (m_Style)
            {
                case Style.CancelButton:
                    m_CancelButton.gameObject.SetActive(true);
                    m_CancelStyleBackgroundSprite.gameObject.SetActive(true);

                    m_RetryButton.gameObject.SetActive(false);
                    m_RetryStyleBackgroundSprite.gameObject.SetActive(false);

                    // Trigger our animation
                    PresentationEffect.TriggerAll(gameObject, "IntroCancel");
                    break;
                case Style.RetryButton:
                    m_CancelButton.gameObject.SetActive(false);
                    m_CancelStyleBackgroundSprite.gameObject.SetActive(false);

                    m_RetryButton.gameObject.SetActive(true);
                    m_RetryStyleBackgroundSprite.gameObject.SetActive(true);

                    // Trigger our animation
                    PresentationEffect.TriggerAll(gameObject, "IntroRetry");
                    break;
            }
        }

        /// <summary>
        /// Entry actions run only on a real change; the return value says whether one happened.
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
                        // Turn off our center anchor
                        NGUITools.SetActive(m_CenterAnchor.gameObject, false);

                        break;

                    // Populate runs after the general Intro effect, so the style's own intro is
                    // triggered second.
                    case State.Showing:
                        // Turn on our center anchor
                        NGUITools.SetActive(m_CenterAnchor.gameObject, true);

                        // Trigger our animation
                        PresentationEffect.TriggerAll(gameObject, "Intro");

                        // Show the button and background for our style
                        Populate();

                        break;

                    // After this the instance cannot be shown again; a new pop-up has to come from
                    // Create.
                    case State.Closing:
                        // Bye bye instance
                        Destroy(gameObject);

                        break;
                }

                return true;
            }

            return false;
        }
    }
}
