/*
 * Shows the multiplier-suspended message when Game asks for it, pausing play, and raises started
 * and finished events around the player's dismissal.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	public class HudGuiFtueMultiplierSuspended : HudGuiFtueMessage
	{
		public static event HudGuiFtueEventHandler<EventArgs>
			StartedExplainingMultiplierSuspendedEvent;
		
		public static event HudGuiFtueEventHandler<EventArgs>
			FinishedExplainingMultiplierSuspendedEvent;
		
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			Game.ExplainMultiplierSuspendedEvent += HandleExplainMultiplierSuspendedEvent;
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			Game.ExplainMultiplierSuspendedEvent -= HandleExplainMultiplierSuspendedEvent;
		}
		
		protected override void OnResumeButtonClick ()
		{
			// The base call hides and resumes before the finished event is raised.
			base.OnResumeButtonClick ();
			
			SafeSendEvent<EventArgs> (FinishedExplainingMultiplierSuspendedEvent, EventArgs.Empty);
		}
		
		private void HandleExplainMultiplierSuspendedEvent (EventArgs args_)
		{
			// Set just before the check below, so this message always pauses.
			m_DoesPause = true;
			
			// Shown before the started event so its listeners see it visible.
			ChangeState (State.Showing);
			
			SafeSendEvent<EventArgs> (StartedExplainingMultiplierSuspendedEvent, EventArgs.Empty);
			
			if (m_DoesPause) {
				SafeSendBasePauseEvent ();
			}
		}
	}
}
