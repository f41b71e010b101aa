/*
 * Hand pointer for slingshots, shown on entering a slingshot flagged for the tutorial and hidden
 * on leaving range, on any touch, or while the collector-bucket overlay shows.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
	public class HudGuiFtueSlingshot : HudGuiFtueHand
	{
		[SerializeField]
		private int m_ShowForUsageCount = 3;
		/// <summary>
		/// Only ever incremented, so the limit spans the component's lifetime, resets included.
		/// </summary>
		private int m_UsageCount;
		
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			Slingshot.EnterSlingshotRangeEvent += HandleShowEvent;
			Slingshot.ExitSlingshotRangeEvent += HandleHideEvent;
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			Slingshot.EnterSlingshotRangeEvent -= HandleShowEvent;
			Slingshot.ExitSlingshotRangeEvent -= HandleHideEvent;
		}
		
		private void HandleShowEvent (EventArgsSlingshot args_)
		{
			// Only show if the slingshot is not an immediate trigger slingshot
			if (args_.slingshot.ftueShow)
			{
				++m_UsageCount;
				if (m_UsageCount <= m_ShowForUsageCount)
				{
					ChangeState (State.Showing);
				}
				else
				{
					ChangeState (State.Hidden);
				}
			}
		}
		
		private void HandleHideEvent (EventArgsSlingshot args_)
		{
			ChangeState (State.Hidden);
		}
		
		private void Update ()
		{
			switch (m_State) {
			case State.Showing:
				// Touchdown hides me
				if (InputController.instance.isTouchDown || HudGui.instance.hudGuiFtueCollectorBuckets.isShowing)
				{
					ChangeState (State.Hidden);
				}
				break;
			}
			
		}
	}
}
