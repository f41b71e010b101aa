/*
 * Event payload holding one Ball; Set overwrites the field and returns this so one instance can be
 * reused.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsBall : System.EventArgs
	{
		public Ball ball;

		public EventArgsBall() { ball = null; }

		public EventArgsBall(Ball ball_)
		{
			ball = ball_;
		}

		public EventArgsBall Set(Ball ball_)
		{
			ball = ball_;

			return this;
		}

	}
}
