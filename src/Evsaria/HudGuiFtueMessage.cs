/*
 * Base for paused text tutorials: subclasses show it on a Game explain event and raise pause, and
 * the resume handler hides it and raises resume only if m_DoesPause is set. A game reset hides it
 * without a resume event.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	public class HudGuiFtueMessage : HudGuiFtue
	{
		public enum State
		{
			None,
			Hidden,
			Showing
		}
		
		protected State m_State;
		[SerializeField]
		protected UILabel m_MessageLabel;
		
		protected virtual void OnEnable ()
		{
			Game.ResetEvent += HandleGameResetEvent;
		}
		
		protected virtual void OnDisable ()
		{
			Game.ResetEvent -= HandleGameResetEvent;
		}
		
		protected void HandleGameResetEvent (EventArgs args_)
		{
			ChangeState (State.Hidden);
		}
		
		/// <summary>
		/// Resume is tied to m_DoesPause so that a message shown without pausing does not resume
		/// play.
		/// </summary>
		protected virtual void OnResumeButtonClick ()
		{
			ChangeState (State.Hidden);
			
			if (m_DoesPause)
			{
				SafeSendBaseResumeEvent ();
			}
		}
		
		protected virtual void Start ()
		{
			// Hide the label
			ChangeState (State.Hidden);
		}
		
		protected virtual bool ChangeState (State state_)
		{
			// Same-state calls return false, so a reset while already hidden does nothing.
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
				
				PresentationEffect.TriggerAll (this.gameObject, "Intro");
				break;
			}
			
			return true;
		}
	}
}
