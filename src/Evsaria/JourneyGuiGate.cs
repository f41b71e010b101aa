/*
 * Runs the panels for a map gate that needs tickets to pass, as a state machine in which every
 * transition goes through ChangeState. ChangeState turns the menu anchors and the background
 * overlay on or off and refreshes the menu it shows. Map node events set the gate name and open a
 * menu. Inventory, Facebook link, store purchase and progression events then refresh or close the
 * current state, so each handler checks m_State first. The gate name yields the ticket item and
 * product ids used for inventory lookups, purchases and Facebook ticket requests.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Evsaria
{
	public class JourneyGuiGate : MonoBehaviour
	{
		/// <summary>
		/// Static, so a handler added here hears every gate instance. The cancel buttons raise it,
		/// and so do the choice menu buttons that go on to ask friends or to buy.
		/// </summary>
		public static event JourneyGuiGateEventHandler<EventArgs> CancelEvent = null;
	
		public delegate void JourneyGuiGateEventHandler<T>(T args_);

		private static readonly string TAG = typeof(JourneyGuiGate).Name;

		/// <summary>
		/// UpdateBuyButton offers buying only while the held quantity is below this: with 2 tickets
		/// held buying is offered, with 3 it is not.
		/// </summary>
		static int m_NumTicketsForGate = 3;
		
		/// <summary>
		/// None holds only until Start, so the first ChangeState always goes through.
		/// ShowingUnlocked never stays current, because ChangeState passes straight on to Hidden.
		/// ShowingAskFriendsInitingFriendSelector leaves the earlier panels showing.
		/// </summary>
		public enum State
		{
			None,
			Hidden,
			ShowingBlocked,
			ShowingComingSoon,
			ShowingChoice,
			ShowingAskFriends,
			ShowingAskFriendsInitingFriendSelector,
			ShowingAskFriendsShowingFriendSelector,
			ShowingBuy,
			ShowingUnlocked,
		};
		State m_State = State.None;

		/// <summary>
		/// Unknown means the inventory is not ready yet, so IsUnlockPossible can give neither Yes
		/// nor No.
		/// </summary>
		enum Unlockability
		{
			No,
			Yes,
			Unknown,
		};

		[SerializeField]
		UIAnchor m_MenuBlockedAnchor = null;
		[SerializeField]
		UIButton m_BlockedContinueButton = null;
		[SerializeField]
		UILabel m_BlockedContinueButtonLabel = null;
		[SerializeField]
		UIAnchor m_MenuComingSoonAnchor = null;
		[SerializeField]
		UIAnchor m_MenuChoiceAnchor = null;
		[SerializeField]
		UIAnchor m_MenuAskFriendsAnchor = null;
		[SerializeField]
		UniversalGuiProfileImage[] m_AskFriendsProfileImages = null;
		[SerializeField]
		UIAnchor m_MenuBuyAnchor = null;
		[SerializeField]
		UIButton m_BuyButton = null;
		[SerializeField]
		UILabel m_BuyButtonLabel = null;
		[SerializeField]
		UISprite m_BuyButtonCoinSprite = null;
		[SerializeField]
		UILabel m_BuyButtonPriceLabel = null;
		[SerializeField]
		UISprite m_BackgroundOverlay = null;

		/// <summary>
		/// Set just before FB.AppRequest so that the callback can log how many seconds the request
		/// took.
		/// </summary>
		DateTime m_ConnectionStartDateTime;

		/// <summary>
		/// Set by both map node events. Every ticket id comes from the number inside it, and the
		/// progression lookup uses it as the node name.
		/// </summary>
		string m_GateName;

		/// <summary>
		/// An event with no handlers is null, so this check keeps a raise with no subscribers from
		/// throwing.
		/// </summary>
		protected void SafeSendEvent<T>(JourneyGuiGateEventHandler<T> event_, T args_)
		{
			if (event_ != null)
			{
				event_.Invoke(args_);
			}
		}

		/// <summary>
		/// Each subscription here has a matching removal in OnDisable, so the static event sources
		/// keep no reference to a disabled instance.
		/// </summary>
		private void OnEnable()
		{
			JourneyGuiMapNodeGate.GateButtonExposedEvent += HandleShowBlockedEvent;
			JourneyGuiMapNodeGate.GateButtonClickedEvent += HandleGateButtonClickedEvent;
			Lanviria.User.LinkedWithFacebookEvent += HandleUserLinkedWithFacebookEvent;
			Lanviria.Inventory.ServerInventoryLoadedEvent += HandleInventoryLoadedEvent;
			Lanviria.Inventory.StoreProductPurchasedEvent += HandleStoreProductPurchasedEvent;

			Progression.MadeForwardProgressEvent += HandleProgressionMadeForwardProgressEvent;
		}

		private void OnDisable()
		{
			JourneyGuiMapNodeGate.GateButtonExposedEvent -= HandleShowBlockedEvent;
			JourneyGuiMapNodeGate.GateButtonClickedEvent -= HandleGateButtonClickedEvent;
			Lanviria.User.LinkedWithFacebookEvent -= HandleUserLinkedWithFacebookEvent;
			Lanviria.Inventory.ServerInventoryLoadedEvent -= HandleInventoryLoadedEvent;
			Lanviria.Inventory.StoreProductPurchasedEvent -= HandleStoreProductPurchasedEvent;

			Progression.MadeForwardProgressEvent -= HandleProgressionMadeForwardProgressEvent;
		}

		void HandleShowBlockedEvent(Lanviria.EventArgsString args_)
		{
			m_GateName = args_.s;
			ChangeState(State.ShowingBlocked);
		}

		/// <summary>
		/// Unknown opens the blocked menu, whose Continue button stays disabled until the inventory
		/// loads.
		/// </summary>
		void HandleGateButtonClickedEvent(Lanviria.EventArgsString args_)
		{
			m_GateName = args_.s;
			switch (IsUnlockPossible())
			{
			case Unlockability.No:
				ChangeState(State.ShowingComingSoon);
				break;
			case Unlockability.Yes:
				ChangeState(State.ShowingChoice);
				break;
			case Unlockability.Unknown:
				ChangeState(State.ShowingBlocked);
				break;
			}
		}

		/// <summary>
		/// Resumes the friend selector once the Facebook prompt shown by InitFriendSelector has led
		/// to a link, but only if the user is still in the waiting state.
		/// </summary>
		void HandleUserLinkedWithFacebookEvent(Lanviria.EventArgsUser args_)
		{
			if (m_State == State.ShowingAskFriendsInitingFriendSelector)
			{
				this.InitFriendSelector();
			}
		}

		/// <summary>
		/// Refreshes whichever shown menu depends on the inventory: the blocked Continue button, or
		/// the buy button's price and enabled state.
		/// </summary>
		void HandleInventoryLoadedEvent(Lanviria.EventArgsUser args_)
		{
			if (m_State == State.ShowingBlocked)
			{
				this.UpdateBlockedContinueButton();
			}
			else if (m_State == State.ShowingBuy)
			{
				this.UpdateBuyButton();
			}
		}

		/// <summary>
		/// A store purchase made while the buy menu is up calls BuyTickets again for one ticket
		/// product.
		/// </summary>
		void HandleStoreProductPurchasedEvent(Lanviria.EventArgsUser args_)
		{
			if (m_State == State.ShowingBuy)
			{
				this.BuyTickets();
			}
		}


		/// <summary>
		/// A missing entry, or one that is not a gate entry, becomes null through the as cast, and
		/// the panel then stays as it is.
		/// </summary>
		void HandleProgressionMadeForwardProgressEvent(Lanviria.EventArgsUser args_)
		{
			if (m_State != State.Hidden)
			{
				ProgressionJourneyEntryGate progressionEntry = Main.instance.user.progression.FindEntryByNodeName(m_GateName) as ProgressionJourneyEntryGate;
				if ((progressionEntry != null) && (progressionEntry.isComplete))
				{
					// The state changed so this GUI is no longer needed.
					ChangeState(State.Hidden);
				}
			}
		}

		/// <summary>
		/// Any answer but Yes, including Unknown, leads to the coming soon menu.
		/// </summary>
		public void OnBlockedContinueButtonClick(GameObject gob_)
		{
			if (IsUnlockPossible() == Unlockability.Yes)
			{
				ChangeState(State.ShowingChoice);
			}
			else
			{
				ChangeState(State.ShowingComingSoon);
			}
		}

		/// <summary>
		/// Yes needs both a successful lookup and an available product. A failed lookup gives No,
		/// not Unknown.
		/// </summary>
		Unlockability IsUnlockPossible()
		{
			if (Main.instance.user.inventory.isInventoryReady)
			{
				bool isAvailableForPurchase = false;
				if (Main.instance.user.inventory.TryGetIsVirtualProductAvailableForPurchase(GetTicketProductId(), out isAvailableForPurchase) && isAvailableForPurchase)
				{
					return Unlockability.Yes;
				}
				else
				{
					return Unlockability.No;
				}
			}
			else
			{
				// Don't know yet.
				return Unlockability.Unknown;
			}
		}

		void UpdateBlockedContinueButton()
		{
			if (Main.instance.user.inventory.isInventoryReady)
			{
				m_BlockedContinueButton.isEnabled = true;
				m_BlockedContinueButtonLabel.text = "Continue";
			}
			else
			{
				m_BlockedContinueButton.isEnabled = false;
				m_BlockedContinueButtonLabel.text = "Loading...";
			}
		}

		public void OnComingSoonCancelButtonClick(GameObject gob_)
		{
			this.SafeSendEvent(CancelEvent, EventArgs.Empty);

			// Stop displaying this GUI.
			ChangeState(State.Hidden);
		}

		public void OnChoiceCancelButtonClick(GameObject gob_)
		{
			this.SafeSendEvent(CancelEvent, EventArgs.Empty);

			// Stop displaying this GUI.
			ChangeState(State.Hidden);
		}

		public void OnChoiceToAskFriendsButtonClick(GameObject gob_)
		{
			// CancelEvent is raised here even though the panel stays open and moves on.
			this.SafeSendEvent(CancelEvent, EventArgs.Empty);

			// Go to the ask friends menu.
			ChangeState(State.ShowingAskFriends);
		}

		public void OnChoiceToBuyButtonClick(GameObject gob_)
		{
			this.SafeSendEvent(CancelEvent, EventArgs.Empty);

			// Go to the buy menu.
			ChangeState(State.ShowingBuy);
		}

		public void OnAskFriendsCancelButtonClick(GameObject gob_)
		{
			this.SafeSendEvent(CancelEvent, EventArgs.Empty);

			// Go back to the choice menu.
			ChangeState(State.ShowingChoice);
		}

		public void OnAskFriendsButtonClick(GameObject gob_)
		{
			// Starts the Facebook flow. ChangeState runs InitFriendSelector on entering this
			// state.
			this.ChangeState(State.ShowingAskFriendsInitingFriendSelector);
		}

		/// <summary>
		/// When logged in, the ids in this gate's redeemed history are turned into Facebook ids,
		/// which arrive asynchronously and are passed to ShowFriendSelector as exclusions. When not
		/// logged in, the Facebook prompt is shown, and HandleUserLinkedWithFacebookEvent retries
		/// once the account is linked.
		/// </summary>
		void InitFriendSelector()
		{
			if (FB.IsLoggedIn)
			{
				List<string> recentlyRedeemedSpecialHistoryBaasIds;
				if (Main.instance.user.gifts.TryGetRedeemedSpecialHistoryBaasIds(GetTicketItemId(), out recentlyRedeemedSpecialHistoryBaasIds))
				{
					// Turns out that this is not ready yet so we must request.
					Lanviria.ProfileCache.instance.RequestFbIdsFromBaasIds(recentlyRedeemedSpecialHistoryBaasIds, new System.Action<List<string>>(ShowFriendSelector));
				}
				else
				{
					// Ask for tickets even from people who have already been asked or have already given tickets.
					ShowFriendSelector(null);
				}
			}
			else
			{
				UniversalGuiPopupFacebookPrompt popup = UniversalGuiPopupFacebookPrompt.Create(this.transform);
				popup.Trigger();
			}
		}

		/// <summary>
		/// The state check drops an answer that comes after the user has left the waiting state.
		/// Moving to the showing state first stops a second call from opening another request. A
		/// null or empty exclusion list becomes a null array, so no one is excluded.
		/// </summary>
		void ShowFriendSelector(List<string> fbIdExclusions_)
		{
			if (m_State == State.ShowingAskFriendsInitingFriendSelector)
			{
				ChangeState(State.ShowingAskFriendsShowingFriendSelector);

				string[] fbExclusions = null;
				if (null != fbIdExclusions_ && fbIdExclusions_.Count > 0)
				{
					fbExclusions = new string[fbIdExclusions_.Count];
					fbIdExclusions_.CopyTo(fbExclusions, 0);
				}
				List<object> filters = new List<object>(1);
				filters.Add("app_users");

				m_ConnectionStartDateTime = DateTime.UtcNow;
				FB.AppRequest
				(
					"I need more tickets to play more levels",
					null,
					filters,
					fbExclusions,
					null,
					string.Empty,
					"Request Tickets",
					ShowFriendsSelectorCallback
				);
			}
		}

		/// <summary>
		/// On error the message is shown and logged, and the state stays
		/// ShowingAskFriendsShowingFriendSelector. On success, each id in the response's "to" list
		/// is converted with ToString and sent as a ticket request for this gate, and then the
		/// panel hides. A response without "to" returns to the ask friends menu, and a null parse
		/// changes nothing.
		/// </summary>
		void ShowFriendsSelectorCallback(FBResult result_)
		{
			string err = null;
			if (result_.Error != null)
			{
				err = "Facebook Error Response:\n" + result_.Error;

				Lanviria.GenericGuiErrorMessage.Create().Trigger(err);

				Lanviria.Helpers.Log(TAG + ": FbAskFriendsCallback took " + (System.DateTime.UtcNow - m_ConnectionStartDateTime).TotalSeconds + "s to be called.  Msg: " + err);
			}
			else
			{
				Lanviria.Helpers.Log(TAG + ": FbAskFriendsCallback took " + (System.DateTime.UtcNow - m_ConnectionStartDateTime).TotalSeconds + "s to be called.  Msg: " + err);

				Dictionary<string, object> dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result_.Text);
				if (null != dict)
				{
					object to;
					if (dict.TryGetValue("to", out to))
					{
						// Ask the chosen friends for tickets.
						List<object> toAsList = to as List<object>;
						List<string> askedFbIds = new List<string>(toAsList.Count);
						for (int i = 0; i < toAsList.Count; i++)
						{
							askedFbIds.Add(toAsList[i].ToString());
						}

						Main.instance.user.gifts.AskFacebookFriends(GetTicketItemId(), askedFbIds);

						ChangeState(State.Hidden);
					}
					else
					{
						// No one chosen, go back to the Ask Friends Menu.
						ChangeState(State.ShowingAskFriends);
					}
				}
			}
		}

		/// <summary>
		/// Fills the slots in order with history ids and then clears the rest with null. With 5
		/// slots and 2 ids, slots 0 and 1 are filled and slots 2 to 4 are cleared. With 7 ids,
		/// slots 0 to 4 are filled, i ends at 7 and the clearing loop is skipped.
		/// </summary>
		void UpdateAskFriendsProfileImages()
		{
			// I could limit this to 5 recently asked, but for now I choose to show most recently asked
			// for all m_AskFriendsProfileImages.
			int i = 0;

			List<string> recentlyRedeemedSpecialHistoryBaasIds;
			if (Main.instance.user.gifts.TryGetRedeemedSpecialHistoryBaasIds(GetTicketItemId(), out recentlyRedeemedSpecialHistoryBaasIds))
			{
				for (; i < recentlyRedeemedSpecialHistoryBaasIds.Count; i++)
				{
					if (i < m_AskFriendsProfileImages.Length)
					{
						m_AskFriendsProfileImages[i].PopulateWithBaasId(recentlyRedeemedSpecialHistoryBaasIds[i]);
					}
				}
			}

			for (; i < m_AskFriendsProfileImages.Length; i++)
			{
				m_AskFriendsProfileImages[i].PopulateWithBaasId(null);
			}
		}

		public void OnBuyCancelButtonClick(GameObject gob_)
		{
			// Goes back to the choice menu instead of hiding.
			this.SafeSendEvent(CancelEvent, EventArgs.Empty);
			ChangeState(State.ShowingChoice);
		}

		void OnBuyButtonClick(GameObject gob_)
		{
			this.BuyTickets();
		}

		/// <summary>
		/// Asks for one unit of this gate's ticket product. Called from the buy button and again
		/// after a store purchase while the buy menu is shown.
		/// </summary>
		void BuyTickets()
		{
			Main.instance.user.inventory.BuyVirtualProduct(GetTicketProductId(), 1);
		}

		/// <summary>
		/// Buying is offered only when the coin price is known and the held quantity is unknown or
		/// below m_NumTicketsForGate. For example, a price of 50 with 1 ticket held shows "Buy for"
		/// and 50. A failed price lookup leaves cost at -1, but that value is never shown, because
		/// the disabled branch hides the price label.
		/// </summary>
		void UpdateBuyButton()
		{
			int currAmount = -1;
			int cost = -1;

			bool couldBePurchased = false;
			if (Main.instance.user.inventory.TryGetVirtualProductCoinPrice(GetTicketProductId(), out cost))
			{
				if (Main.instance.user.inventory.TryGetInventoryItemQuantity(GetTicketItemId(), out currAmount))
				{
					if (currAmount < m_NumTicketsForGate)
					{
						// Needs purchase.
						couldBePurchased = true;
					}
				}
				else
				{
					// Needs purchase.
					couldBePurchased = true;
				}
			}

			if (couldBePurchased)
			{
				m_BuyButton.isEnabled = true;
				m_BuyButtonLabel.text = "Buy for";
				m_BuyButtonPriceLabel.gameObject.SetActive(true);
				m_BuyButtonPriceLabel.text = cost.ToString();
				m_BuyButtonCoinSprite.gameObject.SetActive(true);
			}
			else
			{
				m_BuyButton.isEnabled = false;
				m_BuyButtonLabel.text = "Loading...";
				m_BuyButtonPriceLabel.gameObject.SetActive(false);
				m_BuyButtonCoinSprite.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Returns the number found in m_GateName. If none is found it logs an error and returns 0.
		/// </summary>
		int GetGateNumber()
		{
			int i = 0;
			if (Lanviria.Helpers.ExtractIntFromString(m_GateName, ref i))
			{
				return i;
			}
			else
			{
				Lanviria.Helpers.LogError(TAG + ": GetGateNumber is trying to get the number out of an invalid m_GateName: " + m_GateName);
				return 0;
			}
		}

		string GetTicketItemId()
		{
			// The 000 format pads the number to at least three digits: gate 7 gives ticket_007,
			// gate 123 gives ticket_123, and a failed parse gives ticket_000.
			return string.Format("ticket_{0:000}", GetGateNumber());
		}

		string GetTicketProductId()
		{
			// Gate 7 gives ticket_007_small.
			return GetTicketItemId() + "_small";
		}

		// Use this for initialization
		void Start ()
		{
			// m_State starts as None, so this change always runs and hides every menu and the
			// overlay.
			ChangeState (State.Hidden);
		}


		/// <summary>
		/// Asking for the current state returns false and does nothing, so a menu is not refreshed
		/// or its intro effect run again. Otherwise the new state is stored before the switch, so
		/// methods called from here, such as InitFriendSelector and ShowFriendSelector, see the new
		/// value.
		/// </summary>
		bool ChangeState (State state_)
		{
			if (m_State != state_) {
				m_State = state_;

				switch (m_State) {
					// Hiding raises no CancelEvent. The button handlers that need one raise it
					// themselves.
					case State.Hidden:
						NGUITools.SetActive (m_MenuBlockedAnchor.gameObject, false);
						NGUITools.SetActive (m_MenuComingSoonAnchor.gameObject, false);
						NGUITools.SetActive (m_MenuChoiceAnchor.gameObject, false);
						NGUITools.SetActive (m_MenuAskFriendsAnchor.gameObject, false);
						NGUITools.SetActive (m_MenuBuyAnchor.gameObject, false);
						NGUITools.SetActive (m_BackgroundOverlay.gameObject, false);
						break;

					case State.ShowingBlocked:
						NGUITools.SetActive (m_MenuBlockedAnchor.gameObject, true);
						NGUITools.SetActive (m_MenuComingSoonAnchor.gameObject, false);
						NGUITools.SetActive (m_MenuChoiceAnchor.gameObject, false);
						NGUITools.SetActive (m_MenuAskFriendsAnchor.gameObject, false);
						NGUITools.SetActive (m_MenuBuyAnchor.gameObject, false);
						NGUITools.SetActive (m_BackgroundOverlay.gameObject, true);
						UpdateBlockedContinueButton ();
						Lanviria.PresentationEffect.TriggerAll(m_MenuBlockedAnchor.gameObject, "Intro");
						break;

					case State.ShowingComingSoon:
						NGUITools.SetActive(m_MenuBlockedAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuComingSoonAnchor.gameObject, true);
						NGUITools.SetActive(m_MenuChoiceAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuAskFriendsAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuBuyAnchor.gameObject, false);
						NGUITools.SetActive(m_BackgroundOverlay.gameObject, true);
						Lanviria.PresentationEffect.TriggerAll(m_MenuComingSoonAnchor.gameObject, "Intro");
						break;

					case State.ShowingChoice:
						NGUITools.SetActive(m_MenuBlockedAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuComingSoonAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuChoiceAnchor.gameObject, true);
						NGUITools.SetActive(m_MenuAskFriendsAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuBuyAnchor.gameObject, false);
						NGUITools.SetActive(m_BackgroundOverlay.gameObject, true);
						Lanviria.PresentationEffect.TriggerAll(m_MenuChoiceAnchor.gameObject, "Intro");
						break;

					case State.ShowingAskFriends:
						NGUITools.SetActive(m_MenuBlockedAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuComingSoonAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuChoiceAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuAskFriendsAnchor.gameObject, true);
						NGUITools.SetActive(m_MenuBuyAnchor.gameObject, false);
						NGUITools.SetActive(m_BackgroundOverlay.gameObject, true);
						UpdateAskFriendsProfileImages();
						Lanviria.PresentationEffect.TriggerAll(m_MenuAskFriendsAnchor.gameObject, "Intro");
						break;

					// No anchors change here, so the panels shown before, normally the ask friends
					// menu, stay visible behind the Facebook selector or prompt.
					case State.ShowingAskFriendsInitingFriendSelector:
						this.InitFriendSelector();
						break;

					case State.ShowingBuy:
						NGUITools.SetActive(m_MenuBlockedAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuComingSoonAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuChoiceAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuAskFriendsAnchor.gameObject, false);
						NGUITools.SetActive(m_MenuBuyAnchor.gameObject, true);
						NGUITools.SetActive(m_BackgroundOverlay.gameObject, true);
						UpdateBuyButton();
						Lanviria.PresentationEffect.TriggerAll(m_MenuBuyAnchor.gameObject, "Intro");
						break;

					case State.ShowingUnlocked:
						// Used to signify that this GUI is no longer needed.
						ChangeState(State.Hidden);							
						break;
				}
				return true;
			}
			return false;
		}
	}
}
