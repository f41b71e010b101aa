/*
 * Event payload pairing a Ball with a BallModifier; there is no empty constructor, and Set
 * overwrites both fields and returns this so the instance can be reused.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsBallModifier : System.EventArgs
	{
		public Ball ball;
		public BallModifier ballModifier;


		public EventArgsBallModifier(Ball ball_, BallModifier ballModifier_)
		{
			ball = ball_;
			ballModifier = ballModifier_;
		}

		public EventArgsBallModifier Set(Ball ball_, BallModifier ballModifier_)
		{
			ball = ball_;
			ballModifier = ballModifier_;

			return this;
		}
	
	}
}
