/*
 * Paused message explaining pin values, which can also be spawned from a prefab through Create. It
 * appears on Game's pin-values explain event, raises a started event and a pause, and on dismissal
 * hides, resumes and raises a finished event; isShowing lets other code query it.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	public class HudGuiFtuePinValues : HudGuiFtueMessage
	{
		public static event HudGuiFtueEventHandler<EventArgs>
			StartedExplainingPinValuesEvent;
		
		public static event HudGuiFtueEventHandler<EventArgs>
			FinishedExplainingPinValuesEvent;
		
		public bool isShowing { get { return m_State == State.Showing; } }
		
		public static HudGuiFtuePinValues Create (GameObject prefab_, Transform parent_)
		{
		  HudGuiFtuePinValues hudGuiFtuePinValues = null;
		  
		  // Create returns null when the prefab does not instantiate as a GameObject.
		  GameObject go = Instantiate (prefab_) as GameObject;
		  if (go != null) {
			hudGuiFtuePinValues = go.GetComponent<HudGuiFtuePinValues> ();
			
			// Parent it
			Helpers.Reparent(hudGuiFtuePinValues.transform, parent_);
			
			// Hide it
			hudGuiFtuePinValues.ChangeState (State.Hidden);
		  }
		  // The instance comes back already Hidden, so its own Start later changes nothing.
		  return hudGuiFtuePinValues;
		}
		
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			Game.ExplainPinValuesEvent += HandleExplainPinValuesEvent;
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			Game.ExplainPinValuesEvent -= HandleExplainPinValuesEvent;
		}
		
		protected override void OnResumeButtonClick ()
		{
			base.OnResumeButtonClick ();
			
			SafeSendEvent<EventArgs> (FinishedExplainingPinValuesEvent, EventArgs.Empty);
		}
		
		private void HandleExplainPinValuesEvent (EventArgs args_)
		{
			// Pausing is forced on, so the base resume handler always sends resume.
			m_DoesPause = true;
			
			ChangeState (State.Showing);
			
			SafeSendEvent<EventArgs> (StartedExplainingPinValuesEvent, EventArgs.Empty);
			
			if (m_DoesPause) {
				SafeSendBasePauseEvent ();
			}
		}
	}
}
