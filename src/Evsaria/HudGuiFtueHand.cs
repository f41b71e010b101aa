/*
 * Base for tutorial hand pointers that fade in when a subclass switches them to Showing and hide
 * on a ball death or a game reset. Unlike the message overlays it sends no pause itself;
 * subclasses decide when to show and whether to pause.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	public abstract class HudGuiFtueHand : HudGuiFtue
	{
		public enum State
		{
			None,
			Hidden,
			Showing
		}
		
		protected State m_State;
		
		// Abstract because we don't want this tracking data-specific items (gold meters only vs. just pins, etc.)
		
		protected virtual void OnEnable ()
		{
			Ball.DeathEvent += HandleBallDeathEvent;
			Game.ResetEvent += HandleGameResetEvent;
		}
		
		protected virtual void OnDisable ()
		{
			Ball.DeathEvent -= HandleBallDeathEvent;
			Game.ResetEvent -= HandleGameResetEvent;
		}
		
		protected void HandleGameResetEvent (EventArgs args_)
		{
			ChangeState (State.Hidden);
		}
		
		protected void HandleBallDeathEvent (EventArgsBall args_)
		{
			ChangeState (State.Hidden);
		}
		
		/// <summary>
		/// m_State starts as None, so this first hide always runs.
		/// </summary>
		protected virtual void Start ()
		{
			// Hide the FtueHand
			ChangeState (State.Hidden);
		}
		
		protected virtual bool ChangeState (State state_)
		{
			// An unchanged state returns false, which lets subclasses tell whether a hide actually
			// happened.
			if (m_State == state_)
				return false;
			
			m_State = state_;
			
			switch (m_State) {
			case State.Hidden:
				NGUITools.SetActive (m_Widget.gameObject, false);
				break;
				
			case State.Showing:
				NGUITools.SetActive (m_Widget.gameObject, true);
				
				// fade in
				m_Widget.alpha = 0f;
				TweenAlpha.Begin (m_Widget.gameObject, fadeInDuration, 1f);
				
				PresentationEffect.TriggerAll (this.gameObject);
				break;
			}
			
			return true;
		}
	}
}
