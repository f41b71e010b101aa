/*
 * Switches its GoalListener to met when the pin-collecting goal reports the style set in m_Style,
 * Green by default, adding that subscription next to the base reset subscription. Events are
 * ignored while disabled or once the game is over.
 */
using UnityEngine;


namespace Evsaria
{
	public class GoalListenerPins : GoalListener
	{
		[SerializeField]
		private GoalCollectPins.GoalPinStyle m_Style = GoalCollectPins.GoalPinStyle.Green;

		protected override void OnEnable ()
		{
			base.OnEnable();

			GoalCollectPins.CollectPinsGoalMetEvent += HandleCollectPinsGoalMetEvent;
		}

		protected override void OnDisable ()
		{
			base.OnDisable();

			GoalCollectPins.CollectPinsGoalMetEvent -= HandleCollectPinsGoalMetEvent;
		}

		protected void HandleCollectPinsGoalMetEvent(Lanviria.EventArgsInt args_)
		{
			if (( !enabled ) || ( Game.instance.isGameOver ))
			{ return; }

			// The !m_Met check keeps a repeated report from flipping the state back to not met.
			if ( (args_.i == (int)m_Style) && !m_Met )
			{ Toggle(); }
		}
	}
}
