/*
 * Shows a centred text message while something loads and removes it when closed. Create
 * instantiates the prefab from Resources, keeps it across scene loads and hides its anchor.
 * Trigger sets the text and shows it with the Intro presentation effects. Close destroys the whole
 * object, so each display after closing needs a new Create.
 */
#region Header
using System;
using UnityEngine;
#endregion

namespace Lanviria
{
    public class GenericGuiLoadingMessage : MonoBehaviour
    {
        private static readonly string TAG = typeof(GenericGuiLoadingMessage).Name;

        private enum State
        {
            None,
            Hidden,
            Showing,
            Closing
        };
        /// <summary>
        /// Starts at None, so the Hidden step inside Create always runs.
        /// </summary>
        private State m_State;

        [SerializeField]
        private UIAnchor m_CenterAnchor;
        [SerializeField]
        private UILabel m_MessageLabel;

        #region Monobehaviour's Members
        public static GenericGuiLoadingMessage Create()
        {
            GenericGuiLoadingMessage component = null;

            // If the loaded asset is not a GameObject, the cast yields null and Create returns
            // null.
            var gob = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Gui/GenericGuiLoadingMessage")) as GameObject;
            if (gob != null)
            {
                component = gob.GetComponent<GenericGuiLoadingMessage>();
                GameObject.DontDestroyOnLoad(gob);
                component.ChangeState(State.Hidden);
            }

            return component;
        }

        /// <summary>
        /// Calling this while already Showing updates the label but does not replay the Intro
        /// effects.
        /// </summary>
        public void Trigger(string message_)
        {
            Helpers.Log(TAG + ": showing '" + message_ + "'");
            m_MessageLabel.text = message_;

            ChangeState(State.Showing);
        }

        public void Close()
        {
            ChangeState(State.Closing);
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// Returns false and does nothing when the state is unchanged.
        /// </summary>
        private bool ChangeState(State state_)
        {
            if (m_State != state_)
            {
                m_State = state_;
                switch (m_State)
                {
                    case State.Hidden:
                        NGUITools.SetActive(m_CenterAnchor.gameObject, false);
                        break;

                    case State.Showing:
                        NGUITools.SetActive(m_CenterAnchor.gameObject, true);
                        PresentationEffect.TriggerAll(gameObject, "Intro");
                        break;

                    case State.Closing:
                        // Destroys immediately, with no outro, so the component is not used after
                        // Close.
                        UnityEngine.Object.Destroy(gameObject);
                        break;

                }

                return true;
            }

            return false;
        }
        #endregion
    }
}
