/*
 * Event payload of a Ball, an int and a bool, set only by its constructor.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsBallIntBool : System.EventArgs
	{
		public Ball ball;
		public int i;
		public bool b;


		public EventArgsBallIntBool(Ball ball_, int i_, bool b_)
		{
			ball = ball_;
			i = i_;
			b = b_;
		}
	
	}
}
