/*
 * Base for the tutorial HUD overlays, holding the shown widget and the pause flag. Its static
 * pause and resume events are shared by every subclass, so one listener hears them from any
 * overlay, and all of them go through one null-checked helper.
 */
using UnityEngine;
using System;
using Lanviria;

namespace Evsaria
{
	public abstract class HudGuiFtue : MonoBehaviour
	{
		public delegate void HudGuiFtueEventHandler<T>(T args_);
		
		public static event HudGuiFtueEventHandler<EventArgs>
			PauseEvent;
		
		public static event HudGuiFtueEventHandler<EventArgs>
			ResumeEvent;
		
		protected bool m_DoesPause;
		[SerializeField]
		protected UIWidget m_Widget;
		protected Vector3 m_TrackingWorldPos;
		
		public static float fadeInDuration { get { return .35f; } }
		
		/// <summary>
		/// Invokes event_ only when it has subscribers, so raising an unhandled event does nothing.
		/// </summary>
		protected void SafeSendEvent<T> (HudGuiFtueEventHandler<T> event_, T args_)
		{
			if (event_ != null) {
				event_ (args_);
			}
		}
		
		protected void SafeSendBasePauseEvent ()
		{
			SafeSendEvent<EventArgs> (PauseEvent, EventArgs.Empty);
		}
		
		protected void SafeSendBaseResumeEvent ()
		{
			SafeSendEvent<EventArgs> (ResumeEvent, EventArgs.Empty);
		}
	}
}
