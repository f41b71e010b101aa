/*
 * Event payload pairing a Ball with an int; Set overwrites both and returns this so one instance
 * can be reused.
 */
using UnityEngine;


namespace Evsaria
{
	public class EventArgsBallInt : System.EventArgs
	{
		public Ball ball;
		public int i;


		/// <summary>
		/// int.MinValue marks i as not yet set when built empty.
		/// </summary>
		public EventArgsBallInt(){ ball = null; i = int.MinValue; }

		public EventArgsBallInt(Ball ball_, int i_)
		{
			ball = ball_;
			i = i_;
		}

		public EventArgsBallInt Set(Ball ball_, int i_)
		{
			ball = ball_;
			i = i_;

			return this;
		}
	
	}
}
