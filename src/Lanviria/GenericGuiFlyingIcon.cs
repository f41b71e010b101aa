/*
 * Flies an icon sprite from a start position to a destination object and then raises a static
 * event. Create takes an instance from the object pool, reparents it and hides the sprite. Trigger
 * stores the start, destination and duration, then enters FlyingScaleUp. That state starts an
 * eased position tween over the full duration and a scale-up to double size over half of it. When
 * the scale-up finishes, FlyingScaleDown shrinks the icon toward the destination's size, and
 * Update re-aims both tweens every frame so a moving destination is still reached.
 */
#region Header
using System;
using UnityEngine;
#endregion

namespace Lanviria
{
    public class GenericGuiFlyingIcon : MonoBehaviour
    {
        /// <summary>
        /// Prefixes the log lines written on state changes.
        /// </summary>
        private static readonly string TAG = typeof(GenericGuiFlyingIcon).Name;

        private enum State
        {
            None,
            Hidden,
            FlyingScaleUp,
            FlyingScaleDown,
            Closing
        };
        /// <summary>
        /// Starts at None, the enum default, so the first ChangeState to Hidden always runs.
        /// </summary>
        private State m_State;

        [SerializeField]
        private UISprite m_IconSprite;
        private Vector3 m_StartPos;
        private GameObject m_DestGob;
        /// <summary>
        /// Used only when Trigger has not supplied a duration.
        /// </summary>
        private float m_Duration = 1;
        /// <summary>
        /// Kept after the tween starts so Update can move its end point while it runs.
        /// </summary>
        private TweenPosition m_TweenPosition;
        private TweenScale m_TweenScaleDown;

        #region Events
        /// <summary>
        /// Static, so each subscriber hears every icon's landing, and EventArgs.Empty does not say
        /// which icon it was.
        /// </summary>
        public static event GenericGuiFlyingIconEventHandler<EventArgs> FlightCompleteEvent;

        public delegate void GenericGuiFlyingIconEventHandler<T>(T args_);

        /// <summary>
        /// A delegate with no subscribers is null, so the check lets the event fire with no
        /// listeners.
        /// </summary>
        protected void SafeSendEvent<T>(GenericGuiFlyingIconEventHandler<T> event_, T args_)
        {
            if (event_ != null)
            {
                event_(args_);
            }
        }
        #endregion

        #region Monobehaviour's Members
        public static GenericGuiFlyingIcon Create(GameObject prefab_, Transform parent_)
        {
            GenericGuiFlyingIcon component = null;

            GameObject gob = ObjectPoolController.Instantiate(prefab_);
            // A failed pool instantiate makes Create return null without touching the parent.
            if (gob != null)
            {
                component = gob.GetComponent<GenericGuiFlyingIcon>();
                Helpers.Reparent(component.transform, parent_);
                component.ChangeState(State.Hidden);
            }

            return component;
        }

        /// <summary>
        /// While already in FlyingScaleUp, a second call only overwrites the stored values, because
        /// ChangeState ignores an unchanged state.
        /// </summary>
        public void Trigger(Vector3 start_, GameObject destGob_, float duration_)
        {
            m_StartPos = start_;
            m_DestGob = destGob_;
            m_Duration = duration_;
            ChangeState(State.FlyingScaleUp);
        }

        /// <summary>
        /// Retargets the tweens every frame so that a destination which moves or rescales during
        /// the flight is still met.
        /// </summary>
        private void Update()
        {
            if (m_State == State.FlyingScaleUp || m_State == State.FlyingScaleDown)
            {
                if (m_TweenPosition != null && m_TweenPosition.enabled)
                {
                    // Update to position
                    m_TweenPosition.to = ComputeDestPos();
                }
            }
            // The scale target is refreshed only in the second phase, because only that phase aims
            // at the destination's size.
            if (m_State == State.FlyingScaleDown)
            {
                if (m_TweenScaleDown != null && m_TweenScaleDown.enabled)
                {
                    // Update to scale
                    m_TweenScaleDown.to = ComputeDestScale();
                }
            }
        }

        private Vector3 ComputeDestPos()
        {
            // Converts the destination's world position into this object's local space, the space
            // the position tween animates in.
            return transform.InverseTransformPoint(m_DestGob.transform.position);
        }
        /// <summary>
        /// The target's lossy scale divided by this transform's, the local scale under this object
        /// that matches the target's size wherever this object is placed.
        /// </summary>
        private Vector3 ComputeDestScale()
        {
            Vector3 ownScale = transform.lossyScale;
            return Vector3.Scale(m_DestGob.transform.lossyScale, new Vector3(1f / ownScale.x, 1f / ownScale.y, 1f / ownScale.z));
        }

        /// <summary>
        /// Called by name from the position tween's finish delegate; it neither changes state nor
        /// hides the sprite.
        /// </summary>
        private void OnFlightComplete()
        {
            SafeSendEvent(FlightCompleteEvent, EventArgs.Empty);
        }
        /// <summary>
        /// Called by name when the scale-up tween finishes.
        /// </summary>
        private void OnScaleUpComplete()
        {
            ChangeState(State.FlyingScaleDown);
        }
        #endregion

        #region Local Methods
        /// <summary>
        /// Returns false and does nothing when already in the requested state; None and Closing
        /// have no entry actions.
        /// </summary>
        private bool ChangeState(State state_)
        {
            if (m_State != state_)
            {
                m_State = state_;
                switch (m_State)
                {
                    case State.Hidden:
                        Helpers.Log(TAG + ": Changing to Hidden");
                        NGUITools.SetActive(m_IconSprite.gameObject, false);
                        break;

                    case State.FlyingScaleUp:
                        Helpers.Log(TAG + ": Changing to Showing");
                        NGUITools.SetActive(m_IconSprite.gameObject, true);

                        // Fly to position
                        m_IconSprite.transform.position = m_StartPos;
                        Vector3 destPos = ComputeDestPos();

                        // The position tween runs for the whole duration, so the landing marks the
                        // end of the flight.
                        m_TweenPosition = TweenPosition.Begin(m_IconSprite.gameObject, m_Duration, destPos);
                        m_TweenPosition.method = UITweener.Method.EaseInOut;
                        var flightCompleteDelegate = new EventDelegate(this, "OnFlightComplete");
                        // Clearing first leaves exactly one finish callback on the tween.
                        m_TweenPosition.onFinished.Clear();
                        m_TweenPosition.onFinished.Add(flightCompleteDelegate);

                        // Scale up
                        TweenScale tsUp = TweenScale.Begin(m_IconSprite.gameObject, m_Duration * 0.5f, Vector3.one * 2);
                        // Scale-up uses half the duration; a duration of 1 gives 0.5 s growing to
                        // twice size and 0.5 s shrinking, both ending with the flight.
                        tsUp.method = UITweener.Method.EaseIn;
                        var scaleUpCompleteDelegate = new EventDelegate(this, "OnScaleUpComplete");
                        tsUp.onFinished.Clear();
                        tsUp.onFinished.Add(scaleUpCompleteDelegate);
                        break;

                    case State.FlyingScaleDown:
                        // A repeated OnScaleUpComplete in this state does nothing, since
                        // ChangeState skips an unchanged state.
                        Vector3 scale = ComputeDestScale();
                        m_TweenScaleDown = TweenScale.Begin(m_IconSprite.gameObject, m_Duration * 0.5f, scale);
                        m_TweenScaleDown.method = UITweener.Method.EaseOut;
                        break;

                }

                return true;
            }

            return false;
        }
        #endregion
    }
}
