/*
 * Switches its GoalListener to met on whichever comes first: the scoring system reaching
 * m_StarRating or the pin goal reporting GoalPinStyle.All. Both handlers ignore events while
 * disabled or after the game is over.
 */
using UnityEngine;


namespace Evsaria
{
	public class GoalListenerStarScoreThresholdOrAllPins : GoalListener
	{
		[SerializeField]
		private int m_StarRating = 1;


		protected override void OnEnable ()
		{
			base.OnEnable();

			ScoringSystem.StarScoreThresholdReachedEvent	+= HandleStarScoreThresholdReachedEvent;
			GoalCollectPins.CollectPinsGoalMetEvent			+= HandleCollectPinsGoalMetEvent;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			ScoringSystem.StarScoreThresholdReachedEvent	-= HandleStarScoreThresholdReachedEvent;
			GoalCollectPins.CollectPinsGoalMetEvent			-= HandleCollectPinsGoalMetEvent;
		}

		protected void HandleStarScoreThresholdReachedEvent(Lanviria.EventArgsInt args_)
		{
			if ( (!enabled) || Game.instance.isGameOver )
			{ return; }

			// The !m_Met check in both handlers means that once either source has met the goal,
			// the other cannot flip it back.
			if ( (args_.i == m_StarRating) && !m_Met )
			{ Toggle(); }
		}

		protected void HandleCollectPinsGoalMetEvent(Lanviria.EventArgsInt args_)
		{
			if ( (!enabled) || Game.instance.isGameOver )
			{ return; }

			// Only the All style counts here; reports for single pin styles are ignored.
			if ( (args_.i == (int)GoalCollectPins.GoalPinStyle.All) && !m_Met )
			{ Toggle(); }
		}


	}
}
