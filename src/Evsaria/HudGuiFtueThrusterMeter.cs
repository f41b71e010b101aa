/*
 * Paused message shown on Game's thruster-meter explain event, which sets its label text before
 * fading in and brackets the explanation with started and finished events.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	public class HudGuiFtueThrusterMeter : HudGuiFtueMessage
	{
		public static event HudGuiFtueEventHandler<EventArgs>
			StartedExplainingThrusterMeterEvent;
		
		public static event HudGuiFtueEventHandler<EventArgs>
			FinishedExplainingThrusterMeterEvent;
		
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			Game.ExplainThrusterMeterEvent += HandleExplainThrusterMeterEvent;
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			Game.ExplainThrusterMeterEvent -= HandleExplainThrusterMeterEvent;
		}
		
		protected override void OnResumeButtonClick ()
		{
			base.OnResumeButtonClick ();
			
			SafeSendEvent<EventArgs> (FinishedExplainingThrusterMeterEvent, EventArgs.Empty);
		}
		
		private void HandleExplainThrusterMeterEvent (EventArgs args_)
		{
			// Always pauses, which makes the base resume handler send resume on dismissal.
			m_DoesPause = true;
			
			// Written before the state change so the text is already in place when the widget
			// fades in.
			m_MessageLabel.text = "You've used up your Thrusters, but don't short your circuits!  They'll recharge on their own!";
			
			ChangeState (State.Showing);
			
			SafeSendEvent<EventArgs> (StartedExplainingThrusterMeterEvent, EventArgs.Empty);

			if (m_DoesPause)
			{
				SafeSendBasePauseEvent ();
			}
		}
	}
}
