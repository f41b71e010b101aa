using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	/// <summary>
	/// Hand overlay for thrusters. A trigger whose style matches supplies whether to pause and how
	/// many more thruster uses to stay up for.
	/// </summary>
	public class HudGuiFtueThruster : HudGuiFtueHand
	{
		[SerializeField]
		private FtueTrigger.Style m_Style;
		private int m_ShowForSwipeCount;
		
		// Once we've reached this number, stop showing the FTUE
		private int m_ThrusterCountHideThreshold;
		
		// Not to be confused with m_ThrusterCountHideThreshold
		private bool m_HiddenDueToEmptyThruster;
		
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			FtueTriggerThruster.EnteredTriggerEvent += HandleShowEvent;
			FtueTriggerThruster.ExitedTriggerEvent += HandleHideEvent;
			
			// Hide this if the player is close to the slingshot so that they don't accidentally engage their Thruster, and hide it when they've started their slingshot
			Slingshot.EnterSlingshotRangeEvent += HandleHideEvent;
			
			// Hide this if the player has no Thrusters left as to not confuse with the low Thruster warning message when it appears at the player
			Ball.ThrusterEmptyEvent += HandleThrusterEmptyEvent;
			Ball.ThrusterRechargedEvent += HandleThrusterRechargedEvent;
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			FtueTriggerThruster.EnteredTriggerEvent -= HandleShowEvent;
			FtueTriggerThruster.ExitedTriggerEvent -= HandleHideEvent;
			
			Slingshot.EnterSlingshotRangeEvent -= HandleHideEvent;
			
			Ball.ThrusterEmptyEvent -= HandleThrusterEmptyEvent;
			Ball.ThrusterRechargedEvent -= HandleThrusterRechargedEvent;
		}
		
		private void HandleShowEvent (EventArgsIntIntBool args_)
		{
			if (args_.i1 == (int)m_Style)
			{
				m_DoesPause = args_.b;
				m_ShowForSwipeCount = args_.i2;
				
				// The count this pushes to
				m_ThrusterCountHideThreshold = Game.instance.numThrustersUsed + m_ShowForSwipeCount;
				
				// Exclude include guard if this is a spawn trigger
				if (Main.instance.isFlypaperTap && !m_DoesPause) {
					return ;
				}
				ChangeState (State.Showing);
				
				// Exclude include guard if this is a spawn trigger
				if (m_DoesPause)
				{
					SafeSendBasePauseEvent ();
				}
			}
		}
		
		/// <summary>
		/// Sends a resume only when this hide ends a show that paused; a hand already hidden sends
		/// none.
		/// </summary>
		private void HandleHideEvent (EventArgs args_)
		{
			bool didHide = ChangeState (State.Hidden);
			
			// Exclude include guard if this is a spawn trigger
			if (didHide && m_DoesPause)
			{
				SafeSendBaseResumeEvent();
			}
		}
		
		/// <summary>
		/// Hides only the widget and keeps m_State at Showing, so the recharge handler can tell the
		/// hand was up and bring it back.
		/// </summary>
		private void HandleThrusterEmptyEvent (EventArgsBall args_)
		{
			// Hide if this is up when the Thruster runs out
			if (m_State == State.Showing) {
				m_HiddenDueToEmptyThruster = true;
				NGUITools.SetActive (m_Widget.gameObject, false);
			}
		}
		
		private void HandleThrusterRechargedEvent (EventArgsBall args_)
		{
			if (m_State == State.Showing && m_HiddenDueToEmptyThruster) {
				m_HiddenDueToEmptyThruster = false;
				
				// Need to reset because we hid the NGUI element
				// Set to "Hidden" first so that when we use this function, it will reastablish all of the reset stuff
				ChangeState (State.Hidden);
				ChangeState (State.Showing);
			}
		}
		
		private void Update ()
		{
			switch (m_State) {
			case State.Showing:
				// Check to see if the ftueShow count has been reached
				if (Game.instance.numThrustersUsed >= m_ThrusterCountHideThreshold) {
					ChangeState (State.Hidden);
					
					// Exclude include guard if this is a spawn trigger
					if (m_DoesPause)
					{
						SafeSendBaseResumeEvent();
					}
				}
				break;
			}
			
		}
	}
}
