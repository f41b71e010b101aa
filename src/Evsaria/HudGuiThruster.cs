/*
 * Shows the thruster meter, with one active sprite per unit of the ball's thrusterUses. The meter
 * appears when the board shows or a tutorial step finishes, but only on levels with thrusters
 * available. Tutorial steps, game-over start and failure hide it. Ball spawn, thruster use and
 * recharge events redraw the meter from the ball passed with each event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evsaria {
	public class HudGuiThruster : MonoBehaviour {

		#region State enum
		public enum State {
			None,
			Hidden,
			Showing
		}
		#endregion

		#region private members
		/// <summary>
		/// Starts as None, so Start's change to Hidden always applies.
		/// </summary>
		private State m_State;
		#endregion

		#region inspector members
		[SerializeField]
		private UIAnchor m_Anchor;
		[SerializeField]
		private GameObject m_OriginGob;
		[SerializeField]
		private List<UISprite> m_MeterSprites;
		#endregion

		#region MonoBehaviour functions
		/// <summary>
		/// Each subscription here is mirrored in OnDisable; several tutorial screens share the same
		/// show and hide handlers.
		/// </summary>
		private void OnEnable() {
			Ball.SpawnEvent += HandleUpdateMeterEvent;
			Game.ShowingBoardEvent += HandleShowEvent;
			Game.ShowingGameOverStartedEvent += HandleHideEvent;
			Ball.ThrusterUsedEvent += HandleUpdateMeterEvent;
			Ball.ThrusterRechargedEvent += HandleUpdateMeterEvent;
			HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent += HandleHideEvent;
			HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent += HandleShowEvent;
			HudGuiFtueScoring.StartedExplainingScoringEvent += HandleHideEvent;
			HudGuiFtueScoring.FinishedExplainingScoringEvent += HandleShowEvent;
			HudGuiFtueMultiplierTimedOut.StartedExplainingMultiplierTimedOutEvent += HandleHideEvent;
			HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent += HandleShowEvent;
			HudGuiFtueMultiplierSuspended.StartedExplainingMultiplierSuspendedEvent += HandleHideEvent;
			HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent += HandleShowEvent;
			HudGuiFtuePinValues.StartedExplainingPinValuesEvent += HandleHideEvent;
			HudGuiFtuePinValues.FinishedExplainingPinValuesEvent += HandleShowEvent;
			HudGuiGameOver.ShowingFailureEvent += HandleHideEvent;
		}
		private void OnDisable() {
			Ball.SpawnEvent -= HandleUpdateMeterEvent;
			Game.ShowingBoardEvent -= HandleShowEvent;
			Game.ShowingGameOverStartedEvent -= HandleHideEvent;
			Ball.ThrusterUsedEvent -= HandleUpdateMeterEvent;
			Ball.ThrusterRechargedEvent -= HandleUpdateMeterEvent;
			HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent -= HandleHideEvent;
			HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent -= HandleShowEvent;
			HudGuiFtueScoring.StartedExplainingScoringEvent -= HandleHideEvent;
			HudGuiFtueScoring.FinishedExplainingScoringEvent -= HandleShowEvent;
			HudGuiFtueMultiplierTimedOut.StartedExplainingMultiplierTimedOutEvent -= HandleHideEvent;
			HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent -= HandleShowEvent;
			HudGuiFtueMultiplierSuspended.StartedExplainingMultiplierSuspendedEvent -= HandleHideEvent;
			HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent -= HandleShowEvent;
			HudGuiFtuePinValues.StartedExplainingPinValuesEvent -= HandleHideEvent;
			HudGuiFtuePinValues.FinishedExplainingPinValuesEvent -= HandleShowEvent;
			HudGuiGameOver.ShowingFailureEvent -= HandleHideEvent;
		}
		#endregion

		#region Event Handlers
		private void HandleShowEvent(EventArgs args_) {
			// On levels without thrusters, show requests are ignored, so the meter stays hidden.
			if (Level.instance.isThrusterAvailable) {
				ChangeState(State.Showing);
			}
		}
		private void HandleHideEvent(EventArgs args_) {
			ChangeState(State.Hidden);
		}
		/// <summary>
		/// This overload lets events whose arguments are EventArgsBool bind to hiding; the bool
		/// value is ignored.
		/// </summary>
		private void HandleHideEvent(Lanviria.EventArgsBool args_) {
			ChangeState(State.Hidden);
		}
		private void HandleUpdateMeterEvent(EventArgsBall args_) {
			UpdateMeter(args_.ball);
		}
		#endregion

		#region private functions
		// Use this for initialization
		private void Start() {
			ChangeState(State.Hidden);
		}

		private void UpdateMeter(Ball ball_) {
			// A null ball leaves the meter unchanged. Example with 4 sprites: 2 uses shows the
			// first two and hides the last two, 0 or fewer hides all of them, and more than 4
			// shows all of them.
			if (ball_ != null) {
				int uses = ball_.thrusterUses;
				for (int i = 0; i < m_MeterSprites.Count; ++i) {
					m_MeterSprites[i].gameObject.SetActive(i < uses);
				}
			}
		}
		
		private bool ChangeState(State state_) {
			// Returns true only when the state changes, so repeated show or hide requests do
			// nothing.
			if (m_State != state_) {
				m_State = state_;
				switch (m_State) {
					case State.Hidden: {
						NGUITools.SetActive(m_Anchor.gameObject, false);
						break;
					}
					case State.Showing: {
						NGUITools.SetActive(m_Anchor.gameObject, true);
						break;
					}
				}
				return true;
			}
			return false;
		}
		#endregion
	}
}
