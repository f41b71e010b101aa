/*
 * Event payload pairing a Pin with an int; Set overwrites both and returns this for reuse.
 */
using UnityEngine;


namespace Evsaria
{
	public class EventArgsPinInt : System.EventArgs
	{
		public Pin pin;
		public int i;


		public EventArgsPinInt(Pin pin_, int i_)
		{
			pin = pin_;
			i = i_;
		}

		public EventArgsPinInt Set(Pin pin_, int i_)
		{
			pin = pin_;
			i = i_;

			return this;
		}
	
	}
}
