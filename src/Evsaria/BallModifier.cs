/*
 * Base for the ball's timed power-ups, which live as child objects of a Ball. Each subclass shown
 * sets m_Style in Awake. Its Trigger turns on the effect, starts WaitUntilFinished with m_Duration
 * and calls base.Trigger to raise TriggeredEvent. When the wait ends, Finished lets the subclass
 * undo its effect and raises FinishedEvent, which the owning Ball uses to drop the modifier from
 * its queue. The serialized flags and speed scalar take effect through the Ball while the modifier
 * leads that queue.
 */
using System.Collections;

using Lanviria;

using UnityEngine;

namespace Evsaria
{
    public abstract class BallModifier : MonoBehaviour
    {
        public enum Style
        {
            Fire,
            Emp,
            Teleport,
            Pod,
            Vacuum,
        }

        public delegate void BallModifierEventHandler<T>(T args_);

        /// <summary>
        /// These events are static; EventArgsBallModifier carries both the ball and the modifier,
        /// so listeners can filter by owner.
        /// </summary>
        public static event BallModifierEventHandler<EventArgsBallModifier> TriggeredEvent;
        public static event BallModifierEventHandler<EventArgsBallModifier> FinishedEvent;

        protected Style             m_Style;
        protected Ball              m_Ball;
        
        [SerializeField]
        protected GameObject        m_VisualsGob;
        
        [SerializeField]
        protected float             m_SpeedScalar = 1.0f;
        [SerializeField]
        protected float             m_Duration = 5.0f;
        
        [SerializeField]
        protected bool              m_IsWreckingBall = false;
        [SerializeField]
        protected bool              m_IsKo = false;
        [SerializeField]
        protected bool              m_IsTeleporter = false;
        [SerializeField]
        protected bool              m_IsInvincible = false;
        [SerializeField]
        protected bool              m_IsTrailReplacement = false;
        [SerializeField]
        protected bool              m_IsIgnoreBoardTimerPause = false;

        public BallModifier.Style style
        {
            get { return m_Style; }
        }

        public float speedScalar
        {
            get { return m_SpeedScalar; }
        }

        public bool isWreckingBall
        {
            get { return m_IsWreckingBall; }
        }

        public bool isKo
        {
            get { return m_IsKo; }
        }

        public bool isTeleporter
        {
            get { return m_IsTeleporter; }
        }

        public bool isInvincible
        {
            get { return m_IsInvincible; }
        }

        public bool isTrailReplacement
        {
            get { return m_IsTrailReplacement; }
        }

        public bool isIgnoreBoardTimerPause
        {
            get { return m_IsIgnoreBoardTimerPause; }
        }

        public float duration
        {
            get { return m_Duration; }
        }

        protected void SafeSendEvent<T>(BallModifierEventHandler<T> event_, T args_)
        {
            if (null != event_)
            {
                event_.Invoke(args_);
            }
        }

        protected virtual void Awake()
        {
            // Requires the direct parent to carry a Ball; m_Ball is used by every trigger and
            // event.
            m_Ball = transform.parent.GetComponent<Ball>();
        }

        /// <summary>
        /// Always returns true; subclasses return this after starting their own work.
        /// </summary>
        public virtual bool Trigger()
        {
            SafeSendEvent(TriggeredEvent, new EventArgsBallModifier(m_Ball, this));
            return true;
        }
        
        protected virtual void Finished()
        {
            SafeSendEvent(FinishedEvent, new EventArgsBallModifier(m_Ball, this));
        }

        /// <summary>
        /// Counts down by frame time, except during board-timer pauses unless the modifier ignores
        /// them. Example: a 5 s duration with a 2 s pause in between finishes about 7 s after the
        /// trigger.
        /// </summary>
        protected IEnumerator WaitUntilFinished(float delay_)
        {
            while (delay_ > 0.0f)
            {
                if (m_IsIgnoreBoardTimerPause == false &&
                    Game.instance.isBoardTimerPaused)
                {
                    // No updates while the Board is paused
                }
                else
                {
                    delay_ -= Time.deltaTime;
                }
                // Waits one frame per loop.
                yield return null;
            }
            Finished();
        }
    }
}
