/*
 * Runs the loading overlay that Main instantiates before an async scene load. It survives the load
 * and can show one random tip. When the journey, HUD or cutscene GUI reports that loading is
 * complete, it fades its panel out, shrinks its animation origin to nothing and removes itself
 * after the same outro duration.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
    //===================================================================
    // LoadingScreen
    // A script for controlling the "paper scroll" animations in/out
    //===================================================================
    public class LoadingScreen : MonoBehaviour
    {
        //-- Enums -------------------------------------------//
        //
        public enum State
        {
            None = 0,
            ShowingLoop,
            ShowingOutro,
        }

        //-- Inspector Fields --------------------------------//
        //
        [SerializeField]
        private GameObject  m_AnimationOrigin;
        [SerializeField]
        private UIPanel     m_Panel;
        [SerializeField]
        private GameObject  m_TipAnchor;
        [SerializeField]
        private UILabel[]   m_TipLabels;

        [SerializeField]
        private float       m_OutroDuration = 1.0f;


        //-- Class Members -----------------------------------//
        //
        private State       m_State = State.None;

        //-- Unity Events  -----------------------------------//
        //
        private void OnEnable()
        {
            JourneyGui.LoadingCompleteEvent += HandleSelfDestructEvent;
            HudGui.LoadingCompleteEvent += HandleSelfDestructEvent;
            CutsceneGui.LoadingCompleteEvent += HandleSelfDestructEvent;
        }

        private void OnDisable()
        {
            JourneyGui.LoadingCompleteEvent -= HandleSelfDestructEvent;
            HudGui.LoadingCompleteEvent -= HandleSelfDestructEvent;
            CutsceneGui.LoadingCompleteEvent -= HandleSelfDestructEvent;
        }

        //-- Event Handlers ----------------------------------//
        //
        private void HandleSelfDestructEvent(System.EventArgs args_)
        {
            ChangeState(State.ShowingOutro);
        }

        //-- Functions ---------------------------------------//
        //
        public void ShowTip()
        {
            // Show a random tip
            m_TipAnchor.SetActive(true);
            // Random.Range with int arguments excludes the upper bound. With three labels,
            // tipIndex is 0, 1 or 2 and exactly one label is shown. With no labels the loop does
            // nothing.
            int tipIndex = UnityEngine.Random.Range(0, m_TipLabels.Length);
            for (int i=0; i<m_TipLabels.Length; ++i)
            {
                m_TipLabels[i].gameObject.SetActive((i == tipIndex));
            }
        }

        //===============================================================
        // ChangeState()
        //===============================================================
        protected virtual bool ChangeState(State state_)
        {
            // Asking for the current state returns false and does nothing. A second
            // loading-complete event therefore neither restarts the tweens nor adds another
            // DelayedSelfDestruct.
            if (m_State != state_)
            {
                m_State = state_;

                switch (m_State)
                {
                    case State.ShowingLoop:
                        break;
                    case State.ShowingOutro:
                        m_TipAnchor.gameObject.SetActive(false);
                        // The fade, the shrink and the self-destruct all use m_OutroDuration, so
                        // the object is removed just as both tweens finish.
                        TweenAlpha.Begin(m_Panel.gameObject, m_OutroDuration, 0.0f);
                        TweenScale.Begin(m_AnimationOrigin.gameObject, m_OutroDuration, Vector3.zero);

                        // Self destruct after the spin
                        gameObject.AddComponent<DelayedSelfDestruct>().Trigger(m_OutroDuration);
                        break;
                }

                return true;

            }

            return false;
        }
        //==========================================
        // UNITY Awake
        //==========================================
        private void Awake()
        {
            // Passing the component keeps its whole GameObject alive across the scene load the
            // screen covers.
            DontDestroyOnLoad(this);

            // Instantiate runs Awake immediately, so the tip is hidden before Main can call
            // ShowTip to turn it back on.
            m_TipAnchor.SetActive(false);
        }

        //==========================================
        // UNITY Start
        //==========================================
        private void Start()
        {
            ChangeState(State.ShowingLoop);
        }
    }
}
