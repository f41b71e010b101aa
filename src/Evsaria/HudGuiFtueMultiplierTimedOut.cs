/*
 * Paused message explaining a timed-out multiplier, shown on Game's matching explain event;
 * started and finished events bracket its display for other listeners.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	public class HudGuiFtueMultiplierTimedOut : HudGuiFtueMessage
	{
		public static event HudGuiFtueEventHandler<EventArgs>
			StartedExplainingMultiplierTimedOutEvent;
		
		public static event HudGuiFtueEventHandler<EventArgs>
			FinishedExplainingMultiplierTimedOutEvent;
		
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			Game.ExplainMultiplierTimedOutEvent += HandleExplainMultiplierEvent;
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			Game.ExplainMultiplierTimedOutEvent -= HandleExplainMultiplierEvent;
		}
		
		protected override void OnResumeButtonClick ()
		{
			// Hide and resume happen in the base call, then finished is raised.
			base.OnResumeButtonClick ();
			
			SafeSendEvent<EventArgs> (FinishedExplainingMultiplierTimedOutEvent, EventArgs.Empty);
		}
		
		private void HandleExplainMultiplierEvent (EventArgs args_)
		{
			// Every display of this message pauses, so its resume button always resumes.
			m_DoesPause = true;
			
			ChangeState (State.Showing);
			
			SafeSendEvent<EventArgs> (StartedExplainingMultiplierTimedOutEvent, EventArgs.Empty);
			
			if (m_DoesPause) {
				SafeSendBasePauseEvent ();
			}
		}
	}
}
