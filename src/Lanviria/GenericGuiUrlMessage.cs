/*
 * Shows a dialog with a message, a button that opens a URL and an optional cancel button. Create
 * instantiates the prefab, keeps it across scene loads and hides it. Trigger stores the text, URL
 * and options, then enters ShowingIntro, which plays the Intro effects. A coroutine waits for the
 * effects' reported duration and then moves to Showing. Cancel plays the Outro effects and adds a
 * self-destruct delayed by their length, while the URL button leaves the dialog open.
 */
#region Header
using System.Collections;
using UnityEngine;
#endregion

namespace Lanviria
{
    public class GenericGuiUrlMessage : MonoBehaviour
    {
        private static readonly string TAG = typeof(GenericGuiUrlMessage).Name;
        private enum State
        {
            None,
            Hidden,
            ShowingIntro,
            Showing,
            Closing
        };
        private State m_State;

        [SerializeField]
        private UIAnchor m_CenterAnchor;
        [SerializeField]
        private UILabel m_MessageLabel;
        [SerializeField]
        private UIButton m_CancelButton;
        [SerializeField]
        private UILabel m_UrlButtonLabel;

        /// <summary>
        /// These three values are read only later, by the button handlers and the intro step.
        /// </summary>
        private string m_Url;
        private bool m_IsShowCancelButton;
        private bool m_IsOpenUrlExternally;

        [SerializeField]
        private GameObject m_OriginGob;

        #region Monobehaviour's Members
        public static GenericGuiUrlMessage Create()
        {
            GenericGuiUrlMessage component = null;

            var gob = Object.Instantiate(Resources.Load("Prefabs/Gui/GenericGuiUrlMessage")) as GameObject;
            if (gob != null)
            {
                component = gob.GetComponent<GenericGuiUrlMessage>();
                GameObject.DontDestroyOnLoad(gob);
                component.ChangeState(State.Hidden);
            }

            return component;
        }

        public void Trigger(string message_, string buttonMessage_, string url_, bool isShowCancelButton_, bool isOpenUrlExternally_)
        {
            Helpers.Log(TAG + ": showing '" + message_ + "'");
            m_MessageLabel.text = message_;
            m_UrlButtonLabel.text = buttonMessage_;
            m_Url = url_;
            m_IsShowCancelButton = isShowCancelButton_;
            m_IsOpenUrlExternally = isOpenUrlExternally_;
            ChangeState(State.ShowingIntro);
        }

        /// <summary>
        /// Repeated clicks add only one self-destruct, because Closing is entered once.
        /// </summary>
        public void OnCancelButtonClick(GameObject gob_)
        {
            ChangeState(State.Closing);
        }

        public void OnUrlButtonClick(GameObject gob_)
        {
            // Application.OpenURL hands the link to the system; otherwise the page is shown
            // through EtceteraBinding.showWebPage.
            if (m_IsOpenUrlExternally)
            {
                Application.OpenURL(m_Url);
            }
            else
            {
                EtceteraBinding.showWebPage(m_Url, false);
            }
        }
        #endregion

        #region Local Methods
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

                    case State.ShowingIntro:
                        NGUITools.SetActive(m_CenterAnchor.gameObject, true);

                        // TriggerAll returns the intro length, which sets how long ShowingIntro
                        // lasts before Showing.
                        float fIntroDuration = PresentationEffect.TriggerAll(gameObject, "Intro");
                        StartCoroutine(WaitUntilShowingIntroFinished(fIntroDuration));

                        // Cancel visibility is applied each time the intro starts, from the flag
                        // stored by Trigger.
                        m_CancelButton.gameObject.SetActive(m_IsShowCancelButton);
                        break;

                    case State.Showing:
                        // Once the intro time has passed, the origin object's scale is set to
                        // exactly one.
                        m_OriginGob.transform.localScale = Vector3.one;
                        break;

                    case State.Closing:
                        // Disappear
                        float fOutroDuration = PresentationEffect.TriggerAll(gameObject, "Outro");
                        // Selfdestruct
                        var dsd = gameObject.AddComponent<DelayedSelfDestruct>();
                        // The destroy is delayed by the outro length so the disappear effects can
                        // play out.
                        dsd.Trigger(fOutroDuration);
                        break;

                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs as a coroutine on this object, so it stops if the object is destroyed first.
        /// </summary>
        private IEnumerator WaitUntilShowingIntroFinished(float delay_)
        {
            yield return new WaitForSeconds(delay_);
            ChangeState(State.Showing);
        }
        #endregion
    }
}
