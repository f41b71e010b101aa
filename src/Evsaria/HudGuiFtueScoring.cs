/*
 * Paused scoring tutorial message: Game's scoring explain event shows it and pauses play, the
 * resume button hides it and resumes, and started and finished events frame the explanation;
 * isShowing reports whether it is up.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	public class HudGuiFtueScoring : HudGuiFtueMessage
	{
		public static event HudGuiFtueEventHandler<EventArgs>
			StartedExplainingScoringEvent;
		
		public static event HudGuiFtueEventHandler<EventArgs>
			FinishedExplainingScoringEvent;
		
		public bool isShowing { get { return m_State == State.Showing; } }
		
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			Game.ExplainScoringEvent += HandleExplainScoringEvent;
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			Game.ExplainScoringEvent -= HandleExplainScoringEvent;
		}
		
		protected override void OnResumeButtonClick ()
		{
			base.OnResumeButtonClick ();
			
			SafeSendEvent<EventArgs> (FinishedExplainingScoringEvent, EventArgs.Empty);
		}
		
		private void HandleExplainScoringEvent (EventArgs args_)
		{
			// Forcing the flag ties the pause sent below to the resume in the base handler.
			m_DoesPause = true;
			
			ChangeState (State.Showing);
			
			SafeSendEvent<EventArgs> (StartedExplainingScoringEvent, EventArgs.Empty);
			
			if (m_DoesPause) {
				SafeSendBasePauseEvent ();
			}
		}
	}
}
