/*
 * Runs the pause HUD as a small state machine that switches between a pause-button anchor and a
 * pause-menu anchor. Game and tutorial events that OnEnable subscribes to either hide both anchors
 * or show only the button. Clicking the pause button opens the menu and raises PauseEvent; the
 * menu's other buttons only raise static events for listeners to act on. Every visibility change
 * goes through ChangeState, which ignores a request for the state already held, so a repeated
 * event repeats no effects.
 */
using System;
using UnityEngine;

namespace Evsaria
{
    public class HudGuiPause : MonoBehaviour
    {
        /// <summary>
        /// Generic single-argument delegate shared by the static events below; handlers get the
        /// event args and no sender.
        /// </summary>
        public delegate void HudGuiPauseEventHandler<T>(T args_);

        /// <summary>
        /// The events are static, so a listener subscribes without needing a reference to this
        /// component, and every instance raises into the same invocation list.
        /// </summary>
        public static event HudGuiPauseEventHandler<EventArgs> PauseEvent;                  //called when the pause button is clicked
        public static event HudGuiPauseEventHandler<EventArgs> ResumeEvent;                 //called when the resume button is clicked
        public static event HudGuiPauseEventHandler<EventArgs> RestartEvent;                //called when the restart button is clicked
        public static event HudGuiPauseEventHandler<EventArgs> QuitEvent;                   //called when the journey button is clicked
        public static event HudGuiPauseEventHandler<EventArgs> SettingsEvent;               //called when the settings button is clicked

        //--------------------------------------------------------------
        // Public Types
        public enum State
        {
            /// <summary>
            /// None is the enum's default, so m_State starts here and the first ChangeState call,
            /// from Start or an event, always takes effect.
            /// </summary>
            None,

            Hidden,
            ShowingButton,
            ShowingMenu,
            /// <summary>
            /// Unlike ShowingMenu, this state shows the menu with no intro effect and no
            /// PauseEvent, and sets the menu's scale directly to one.
            /// </summary>
            ShowingMenuImmediate
        }

        //--------------------------------------------------------------
        // Private Vars
        private State m_State;

        /// <summary>
        /// Both anchors are set in the inspector; ChangeState uses them without null checks, so
        /// they must be assigned before Start runs.
        /// </summary>
        [SerializeField]
        private UIAnchor m_ButtonAnchor;

        [SerializeField]
        private UIAnchor m_MenuAnchor;

        //--------------------------------------------------------------

        //--------------------------------------------------------------
        // Private Methods

        protected void SafeSendEvent<T>(HudGuiPauseEventHandler<T> event_, T args_)
        {
            // An event field is null when nobody is subscribed. The delegate arrives as a
            // parameter, so a handler unsubscribing between the check and the call cannot null it.
            if (event_ != null) event_(args_);
        }

        //--------------------------------------------------------------

        //--------------------------------------------------------------
        // Unity Monobehaviour Methods
        private void OnEnable()
        {
            // Each subscription added here has a matching removal in OnDisable, so a disabled
            // component receives no game or tutorial events.
            Game.ShowingPauseEvent += new Game.GameEventHandler<EventArgs>(HandleShowingPauseEvent);
            Game.ShowingBoardEvent += new Game.GameEventHandler<EventArgs>(HandleShowButtonEvent);
            Game.ShowingGameOverStartedEvent += new Game.GameEventHandler<EventArgs>(HandleHideEvent);
            Game.ResetEvent += new Game.GameEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowButtonEvent);
            HudGuiFtuePinValues.StartedExplainingPinValuesEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtuePinValues.FinishedExplainingPinValuesEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowButtonEvent);
        }

        private void OnDisable()
        {
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method; without these removals the static events would keep calling into
            // a disabled or destroyed component.
            Game.ShowingPauseEvent -= new Game.GameEventHandler<EventArgs>(HandleShowingPauseEvent);
            Game.ShowingBoardEvent -= new Game.GameEventHandler<EventArgs>(HandleShowButtonEvent);
            Game.ShowingGameOverStartedEvent -= new Game.GameEventHandler<EventArgs>(HandleHideEvent);
            Game.ResetEvent -= new Game.GameEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowButtonEvent);
            HudGuiFtuePinValues.StartedExplainingPinValuesEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtuePinValues.FinishedExplainingPinValuesEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowButtonEvent);
        }

        private void HandleShowingPauseEvent(EventArgs args_)
        {
        }

        private void HandleShowButtonEvent(EventArgs args_)
        {
            ChangeState(State.ShowingButton);
        }

        private void HandleHideEvent(EventArgs args_)
        {
            ChangeState(State.Hidden);
        }

        public void OnPauseButtonClick(GameObject gob_)
        {
            // If the menu is already showing, ChangeState does nothing, so a double click raises
            // PauseEvent only once.
            ChangeState(State.ShowingMenu);
        }

        public void OnResumeButtonClick(GameObject gob_)
        {
            // Resume changes no state here; the menu stays up until one of the subscribed events
            // moves the state to ShowingButton or Hidden.
            SafeSendEvent(ResumeEvent, EventArgs.Empty);
        }

        public void OnRestartButtonClick(GameObject gob_)
        {
            SafeSendEvent(RestartEvent, EventArgs.Empty);
        }

        public void OnJourneyButtonClick(GameObject gob_)
        {
            SafeSendEvent(QuitEvent, EventArgs.Empty);
        }

        public void OnSettingsButtonClick(GameObject gob_)
        {
            SafeSendEvent(SettingsEvent, EventArgs.Empty);
        }

        void Start()
        {
            // Leaves both anchors inactive until a game or tutorial event asks for the button.
            ChangeState(State.Hidden);
        }

        //--------------------------------------------------------------

        //--------------------------------------------------------------
        // Private Methods
        private bool ChangeState(State state_)
        {
            if (m_State != state_)
            {
                m_State = state_;
                switch (m_State)
                {
                    case State.Hidden:
                        NGUITools.SetActive(m_ButtonAnchor.gameObject, false);
                        NGUITools.SetActive(m_MenuAnchor.gameObject, false);
                        break;
                    case State.ShowingButton:
                        NGUITools.SetActive(m_ButtonAnchor.gameObject, true);
                        NGUITools.SetActive(m_MenuAnchor.gameObject, false);
                        Lanviria.PresentationEffect.TriggerAll(m_ButtonAnchor.gameObject, "Intro");
                        break;
                    case State.ShowingMenu:
                        // A forced garbage collection runs on every entry into the menu, so its
                        // cost falls on the pause click.
                        System.GC.Collect();

                        NGUITools.SetActive(m_ButtonAnchor.gameObject, false);
                        NGUITools.SetActive(m_MenuAnchor.gameObject, true);
                        // PauseEvent is raised only after the menu is active and its intro effect
                        // started, so listeners see the menu already up.
                        Lanviria.PresentationEffect.TriggerAll(m_MenuAnchor.gameObject, "Intro", Lanviria.PresentationEffect.PlayWhilePaused.Yes);
                        SafeSendEvent(PauseEvent, EventArgs.Empty);
                        break;
                    case State.ShowingMenuImmediate:
                        NGUITools.SetActive(m_ButtonAnchor.gameObject, false);
                        NGUITools.SetActive(m_MenuAnchor.gameObject, true);
                        m_MenuAnchor.transform.localScale = Vector3.one;
                        break;
                }

                // True means the state actually changed; callers in this class ignore the result.
                return true;
            }

            return false;
        }

        //--------------------------------------------------------------
    }

} // namespace Evsaria
