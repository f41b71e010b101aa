/*
 * Shows a button for the first incomplete bonus map node; pressing it centres the journey map on
 * that node and hides the button. Visibility is decided when progression from the server is ready,
 * either at Start or when the load event reports success. A small state machine ensures the intro
 * effect plays only on a change into Showing.
 */
using UnityEngine;
using System;

using Lanviria;

namespace Evsaria
{
    public class JourneyGuiAnnoucementBonus : MonoBehaviour
    {
        public enum State
        {
            None,
            Hidden,
            Showing
        }

        /// <summary>
        /// Starts at None, the enum default, so the first ChangeState call always applies, whatever
        /// state it asks for.
        /// </summary>
        private State m_State;

        [SerializeField]
        private UIAnchor m_ButtonAnchor;

        private string m_FirstIncompleteBonusMapNodeName;

        void OnEnable()
        {
            Progression.ServerProgressionLoadedEvent += HandleProgressionLoadedEvent;
        }

        void OnDisable()
        {
            Progression.ServerProgressionLoadedEvent -= HandleProgressionLoadedEvent;
        }

        void HandleProgressionLoadedEvent(EventArgsUserBoolString args_)
        {
            // A load that reports failure leaves the button as it is.
            if (args_.b)
            {
                UpdateButton();
            }
        }

        public void OnButtonPress(GameObject gob_)
        {
            if (!String.IsNullOrEmpty(m_FirstIncompleteBonusMapNodeName))
            {
                JourneyGui.instance.journeyGuiMap.CenterScrollViewOnMapNode(m_FirstIncompleteBonusMapNodeName, true);
                ChangeState(State.Hidden);
            }
        }
        
        private void Start()
        {
            if (Main.instance.user.progression.isServerReady)
            {
                UpdateButton();
            }
            else
            {
                ChangeState(State.Hidden);
            }
        }

        private void UpdateButton()
        {
            // Node indices run from 1 to the number of configured bonuses. For example, with three
            // bonuses where entry 1 is complete and entry 2 is not, the loop stops at 2 and keeps
            // its node name. Null entries are skipped.
            int n = GlobalConfig.instance.bonusOrderList.Count;
            ProgressionJourneyEntryBonus bonus = null;
            bool showButton = false;
            for (int i = 0; i < n; i++)
            {
                bonus = Main.instance.user.progression.FindBonusEntryByNodeIndex(i + 1);
                if ((bonus != null) && !bonus.isComplete)
                {                    
                    showButton = true;
                    break;
                }
            }

            if (showButton)
            {
                m_FirstIncompleteBonusMapNodeName = bonus.nodeName;
                ChangeState(State.Showing);
            }
            else
            {
                // When nothing is incomplete, the stored node name keeps its previous value.
                ChangeState(State.Hidden);
            }
        }

        /// <summary>
        /// Returns true only when the state actually changed; asking for the current state does
        /// nothing, so a repeated Showing does not replay Intro.
        /// </summary>
        private bool ChangeState(State state_)
        {
            if (m_State != state_)
            {
                m_State = state_;
                switch (m_State)
                {
                    case State.Hidden:
                        NGUITools.SetActive(m_ButtonAnchor.gameObject, false);
                        break;
                    case State.Showing:
                        NGUITools.SetActive(m_ButtonAnchor.gameObject, true);
                        PresentationEffect.TriggerAll(m_ButtonAnchor.gameObject, "Intro");
                        break;
                }

                return true;
            }
            return false;
        }
    }
}
