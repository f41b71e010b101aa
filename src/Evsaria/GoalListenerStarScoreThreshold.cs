/*
 * Switches its GoalListener when the scoring system reports reaching the star rating in
 * m_StarRating, 1 by default, subscribing alongside the base reset handler.
 */
using UnityEngine;


namespace Evsaria
{
	public class GoalListenerStarScoreThreshold : GoalListener
	{
		[SerializeField]
		private int m_StarRating = 1;


		protected override void OnEnable ()
		{
			base.OnEnable();

			ScoringSystem.StarScoreThresholdReachedEvent += HandleStarScoreThresholdReachedEvent;
		}

		protected override void OnDisable ()
		{
			base.OnDisable();

			ScoringSystem.StarScoreThresholdReachedEvent -= HandleStarScoreThresholdReachedEvent;
		}

		protected void HandleStarScoreThresholdReachedEvent(Lanviria.EventArgsInt args_)
		{
			if ( Game.instance.isGameOver )
			{ return; }

			// Toggle flips the state, so each matching event switches it; Toggle itself does
			// nothing while disabled.
			if ( args_.i == m_StarRating )
			{ Toggle(); }
		}

	}
}
