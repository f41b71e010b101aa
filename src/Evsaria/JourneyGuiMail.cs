using System.Collections.Generic;

using UnityEngine;
using Lanviria;

namespace Evsaria
{
	/// <summary>
	/// The gift inbox on the journey map. When the user's gifts load with anything in them it
	/// shows itself (once per session, Gifts.hasAutoShown) with the count of gifts to redeem and
	/// friends' requests to fulfil; its redeem button sends them all through
	/// Gifts.RedeemGiftsAndFulfillRequests.
	/// </summary>
	public class JourneyGuiMail : MonoBehaviour
	{
		public enum State { None, Hidden, Showing }

		private State m_State = State.None;

		[SerializeField] private GameObject m_MenuGob;
		[SerializeField] private UILabel m_MessageLabel;

		void OnEnable()
		{
			Gifts.AllGiftsLoadedEvent += HandleAllGiftsLoadedEvent;
		}

		void OnDisable()
		{
			Gifts.AllGiftsLoadedEvent -= HandleAllGiftsLoadedEvent;
		}

		void Start()
		{
			ChangeState(State.Hidden);
			// The gifts may have loaded before the journey did.
			AutoShow();
		}

		private void HandleAllGiftsLoadedEvent(EventArgsUser args_)
		{
			if (args_.user == Main.instance.user)
			{
				AutoShow();
			}
		}

		private void AutoShow()
		{
			Gifts gifts = Main.instance.user.gifts;
			int quantity;
			if (m_State == State.Hidden && !gifts.hasAutoShown && gifts.TryGetTotalQuantity(out quantity) && quantity > 0)
			{
				gifts.hasAutoShown = true;
				ChangeState(State.Showing);
			}
		}

		public void OnRedeemButtonClick(GameObject gob_)
		{
			Gifts gifts = Main.instance.user.gifts;
			List<Dictionary<string, object>> giftsToRedeem;
			List<Dictionary<string, object>> requestsToFulfill;
			if (!gifts.TryGetRedeemableList(out giftsToRedeem))
			{
				giftsToRedeem = new List<Dictionary<string, object>>();
			}
			if (!gifts.TryGetRequestedList(out requestsToFulfill))
			{
				requestsToFulfill = new List<Dictionary<string, object>>();
			}
			gifts.RedeemGiftsAndFulfillRequests(giftsToRedeem, requestsToFulfill);
			ChangeState(State.Hidden);
		}

		private bool ChangeState(State state_)
		{
			if (m_State != state_)
			{
				m_State = state_;
				switch (m_State)
				{
				case State.Hidden:
					NGUITools.SetActive(m_MenuGob, false);
					break;

				case State.Showing:
					List<Dictionary<string, object>> list;
					int numGifts = Main.instance.user.gifts.TryGetRedeemableList(out list) ? list.Count : 0;
					int numRequests = Main.instance.user.gifts.TryGetRequestedList(out list) ? list.Count : 0;
					m_MessageLabel.text = "Gifts from friends: " + numGifts + "\nFriends asking for help: " + numRequests;
					NGUITools.SetActive(m_MenuGob, true);
					PresentationEffect.TriggerAll(m_MenuGob, "Intro");
					break;
				}
				return true;
			}
			return false;
		}
	}
}
