/*
 * Event payload carrying one Pin, fixed at construction.
 */
using UnityEngine;


namespace Evsaria
{
	public class EventArgsPin : System.EventArgs
	{
		public Pin pin;


		public EventArgsPin(Pin pin_)
		{
			pin = pin_;
		}
	
	}
}
