/*
 * Event payload of a Ball, an int and a GameObject; Set overwrites all three and returns this so
 * one instance can be reused.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsBallIntGob : System.EventArgs
	{
		public Ball ball;
		public int i;
		public GameObject gob;

		/// <summary>
		/// The empty form uses null and int.MinValue as unset markers.
		/// </summary>
		public EventArgsBallIntGob() { ball = null; i = int.MinValue; gob = null; }

		public EventArgsBallIntGob(Ball ball_, int i_, GameObject gob_)
		{
			ball = ball_;
			i = i_;
			gob = gob_;
		}

		public EventArgsBallIntGob Set(Ball ball_, int i_, GameObject gob_)
		{
			ball = ball_;
			i = i_;
			gob = gob_;

			return this;
		}

	}
}
