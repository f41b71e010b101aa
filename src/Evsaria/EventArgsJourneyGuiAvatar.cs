/*
 * Event payload carrying one JourneyGuiAvatar; Set swaps the avatar and returns the same instance
 * so it can be raised again.
 */
using UnityEngine;

namespace Evsaria
{
	public class EventArgsJourneyGuiAvatar : System.EventArgs
	{
		public JourneyGuiAvatar avatar;

		public EventArgsJourneyGuiAvatar(JourneyGuiAvatar avatar_)
		{
			avatar = avatar_;
		}

		public EventArgsJourneyGuiAvatar Set(JourneyGuiAvatar avatar_)
		{
			avatar = avatar_;
			return this;
		}
	
	}
}
