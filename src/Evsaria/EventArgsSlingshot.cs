/*
 * Event payload carrying one Slingshot, fixed at construction.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsSlingshot : System.EventArgs
	{
		public Slingshot slingshot;


		public EventArgsSlingshot(Slingshot slingshot_)
		{
			slingshot = slingshot_;
		}
	
	}
}
