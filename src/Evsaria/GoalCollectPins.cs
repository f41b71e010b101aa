/*
 * Counts collected pins toward a level goal. For a single style, only pins of that style count.
 * Each count up to the required amount is announced, and the goal is met when the count equals
 * that amount. With mustCollectAllOfStyle, the requirement becomes the number of pins of that
 * style once pin distribution finishes. With All, every collected pin counts toward the game's
 * collectable total. A game reset zeroes the count.
 */
using UnityEngine;
using System;
using System.Linq;
using Lanviria;


namespace Evsaria
{
	public class GoalCollectPins : Goal
	{
		[SerializeField] GoalPinStyle m_GoalPinStyle;
		/// <summary>
		/// The pin handlers cast between this enum and Pin.Style by integer value, so the colour
		/// entries must keep the same numbers as the matching Pin.Style members.
		/// </summary>
		public enum GoalPinStyle
		{
			Blue,
			Green,
			Orange,
			Purple,
			White,
			All = 100		// NOTE: just in case one day we repurpose the above values to a flag-enum
		}
		public GoalPinStyle goalPinStyle { get { return m_GoalPinStyle; } }

		[SerializeField] bool m_MustCollectAllOfStyle = false;
		public bool mustCollectAllOfStyle { get { return m_MustCollectAllOfStyle; } }

		int m_AmountCollected = 0;
		[SerializeField][HideInInspector] int m_AmountRequired = 0;
		public int amountRequired { get { return m_AmountRequired; } set { m_AmountRequired = value; } }

		public static event GoalEventHandler<EventArgsPinIntInt> CollectPinsGoalRequirementEvent;
		public static event GoalEventHandler<EventArgsInt> CollectPinsGoalMetEvent;

		public override void Init()
		{
			GameReset();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Level.PinDistributionFinishedEvent += HandlePinDistributionFinishedEvent;
			Pin.PinCollectEvent += HandlePinCollectEvent;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Level.PinDistributionFinishedEvent -= HandlePinDistributionFinishedEvent;
			Pin.PinCollectEvent -= HandlePinCollectEvent;
		}

		void HandlePinDistributionFinishedEvent( EventArgs args_ ) {
			if (m_MustCollectAllOfStyle) {
				m_AmountRequired = Game.instance.GetPinList((Pin.Style)m_GoalPinStyle).Count;
			}
		}

		void HandlePinCollectEvent( EventArgsPin args_ )
		{
			// The All branch sends no requirement event. Once the count reaches the total, Meet
			// runs again for every further pin.
			if (m_GoalPinStyle == GoalPinStyle.All) {
				m_AmountCollected += 1;
				if (m_AmountCollected >= Game.instance.numAllCollectablePins) {
					Meet();
				}
			} else {
				if ((int)args_.pin.style == (int)m_GoalPinStyle)
				{
					m_AmountCollected += 1;
					// Here is an example with 3 required: the first, second and third matching
					// pins each send the requirement event, and the third also meets the goal. A
					// fourth pin gives 4 > 3, so it sends nothing. With 0 required, no event is
					// sent and the goal is never met here.
					if (m_AmountCollected <= m_AmountRequired)
					{
						SafeSendEvent(CollectPinsGoalRequirementEvent, new EventArgsPinIntInt( args_.pin, m_AmountCollected, m_AmountRequired ) );
						if (m_AmountCollected == m_AmountRequired)
						{
							Meet();
						}
					}
				}
			}
		}

		protected override void GameReset()
		{
			m_AmountCollected = 0;
		}

		protected override void Meet()
		{
			base.Meet();
			// The met event carries the style's integer value. For All, that value is 100.
			SafeSendEvent(CollectPinsGoalMetEvent, new EventArgsInt((int)m_GoalPinStyle) );
		}



	}
}
