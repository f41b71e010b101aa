/*
 * Event payload carrying a Main.ReturnToJourneyStyle value, fixed at construction.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsReturnToJourneyStyle : System.EventArgs
	{
		public Main.ReturnToJourneyStyle style;


		public EventArgsReturnToJourneyStyle(Main.ReturnToJourneyStyle style_)
		{
			style = style_;
		}
	
	}
}
