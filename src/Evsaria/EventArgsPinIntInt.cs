/*
 * Event payload of a Pin and two ints, set only by its constructor.
 */
using UnityEngine;


namespace Evsaria
{
	public class EventArgsPinIntInt : System.EventArgs
	{
		public Pin pin;
		public int i1;
		public int i2;


		public EventArgsPinIntInt(Pin pin_, int i1_, int i2_)
		{
			pin = pin_;
			i1 = i1_;
			i2 = i2_;
		}
	
	}
}
