/*
 * Hand pointer that appears when a flagged spin flinger is entered and hides on the next touch,
 * ball death or game reset; it sends no pause.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
	public class HudGuiFtueSpinFlinger : HudGuiFtueHand
	{
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			// Pick up and handle the show event
			SpinFlinger.EnterEvent += HandleShowEvent;
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			SpinFlinger.EnterEvent -= HandleShowEvent;
		}
		
		private void HandleShowEvent (EventArgsToy args_)
		{
			// Unflagged flingers leave the hand in its current state.
			if (args_.toy.ftueShow)
			{
				ChangeState (State.Showing);
			}
		}
		
		private void Update ()
		{
			// ANY touchdown hides me 
			switch (m_State) {
			case State.Showing:
				if (InputController.instance.isTouchDown) {
					ChangeState (State.Hidden);
				}
				break;
			}
			
		}
	}
}
