/*
 * Drives the journey map's level objective popup: it shows a chosen level's title, description,
 * stars, best score and powerup slots, and starts the level or its cutscene. A level button click,
 * a restart request or the local user's avatar arriving at a level node opens it. Each of these
 * stores the scene name, node name and cutscene flag that are used later. ChangeState switches the
 * panel and the powerup details menu, and acts only on a real state change. Pressing play spends
 * one energy when logged in, then waits for a flying energy icon to land before raising the play
 * or cutscene event.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
	public class JourneyGuiObjective : MonoBehaviour
	{
		public delegate void JourneyGuiObjectiveEventHandler<T>(T args_);
		public static event JourneyGuiObjectiveEventHandler<EventArgsStringString> PlayGameEvent = null; // <scene name, journey node name>
		public static event JourneyGuiObjectiveEventHandler<EventArgsStringString> PlayCutsceneEvent = null; // <scene name, journey node name>
		/// <summary>
		/// Raised when a logged-in player presses play with zero energy; the level is not started
		/// in that case.
		/// </summary>
		public static event JourneyGuiObjectiveEventHandler<System.EventArgs> NeedMoreEnergyEvent = null;
		public static event JourneyGuiObjectiveEventHandler<System.EventArgs> CancelEvent = null;
		/// <summary>
		/// Raised each time the panel enters Showing, after its labels are filled and its intro
		/// effect has started.
		/// </summary>
		public static event JourneyGuiObjectiveEventHandler<System.EventArgs> ShowingEvent = null;
		/// <summary>
		/// Hidden and Showing switch the whole anchor on or off. ShowingPowerupDetails keeps the
		/// anchor active and also opens the details menu. None is the state before the first
		/// ChangeState call.
		/// </summary>
		public enum State { None, Hidden, Showing, ShowingPowerupDetails }
		private State m_State = State.None;
		/// <summary>
		/// Describes the level currently on offer; set by the show handlers and read when the panel
		/// is filled and when the energy icon lands.
		/// </summary>
		private string m_SceneName;
		private string m_JourneyNodeName;
		private bool m_HasCutscene;
		[SerializeField] private UIAnchor m_Anchor;
		[SerializeField] private UILabel m_TitleLabel;
		[SerializeField] private string m_SfxPlay;
		[SerializeField] private UIButton m_PlayButton;
		[SerializeField] private UISprite m_PlayButtonEnergyIcon;
		[SerializeField] private GameObject m_PrefabFlyingEnergyIcon;
		[SerializeField] private UIButton m_CancelButton;
		[SerializeField] private UISprite[] m_StarSprites;
		[SerializeField] private UILabel m_ScoreValueLabel;
		[SerializeField] private UILabel m_DescLabel;
		[System.Serializable]
		public struct PowerupButtonLockSpritePair
		{
			public UniversalGuiPowerupButton	powerupButton;
			public UISprite						lockSprite;
		}
		[SerializeField] private PowerupButtonLockSpritePair[] m_Powerups;

		[SerializeField] private GameObject m_PowerupDetailsMenu;
		[SerializeField] private UILabel m_PowerupDetailsPriceLabel;
		[SerializeField] private UILabel m_PowerupDetailsPurchaseQuantityLabel;
		[SerializeField] private UILabel m_PowerupDetailsOwnedQuantityLabel;
		[SerializeField] private UILabel m_PowerupDetailsNameLabel;
		[SerializeField] private UISprite m_PowerupDetailsIcon;
		[SerializeField] private UILabel m_PowerupDetailsDescLabel;
		/// <summary>
		/// Filled through the out parameter in the powerup button handler; while null,
		/// PopulatePowerupDetailsMenu does nothing.
		/// </summary>
		private PowerupSpec m_PowerupDetailsPowerupSpec = null;

		/// <summary>
		/// Invokes the event only when it has subscribers, so raising an event with no listeners
		/// does nothing.
		/// </summary>
		protected void SafeSendEvent<T>(JourneyGuiObjectiveEventHandler<T> event_, T args_) { if (null != event_) event_(args_); }

		// Hook up our event handlers.
		void OnEnable()
		{
			// Level buttons and restart requests both carry scene name, node name and cutscene
			// flag, so they share HandleShowEvent.
			JourneyGuiMap.LevelRestartRequestedEvent                        += HandleShowEvent;
			JourneyGuiAvatar.ReachedMoveAlongPathDestinationEvent         += HandleAvatarReachedMoveAlongPathDestinationEvent;
			JourneyGuiMapNodeLevel.LevelButtonClickedEvent                  += HandleShowEvent;
            // The end of a flying icon's flight is what turns a play press into PlayGameEvent or
            // PlayCutsceneEvent.
            GenericGuiFlyingIcon.FlightCompleteEvent           += this.HandleIconFlightCompleteEvent;
			Energy.EnergyLoadedEvent         += HandleEnergyLoadedEvent;
			Progression.LocalProgressionLoadedEvent += HandleProgressionLoadedEvent;
			Progression.ServerProgressionLoadedEvent += HandleProgressionLoadedEvent;
			UniversalGuiPowerupButton.ButtonClickedEvent += HandlePowerupButtonClickedEvent;
			Inventory.ServerInventoryLoadedEvent += HandleInventoryLoadedEvent;
			// Removing an item changes badge counts, so it reuses the inventory-loaded refresh.
			Inventory.LocalInventoryItemRemovedEvent += HandleInventoryLoadedEvent;
			Inventory.VirtualProductPurchasedEvent += HandleVirtualProductPurchasedEvent;
			Inventory.VirtualAndStoreProductsLoadedEvent += HandleVirtualAndStoreProductsLoadedEvent;
		}

		void OnDisable()
		{
			JourneyGuiMap.LevelRestartRequestedEvent                        -= HandleShowEvent;
			JourneyGuiAvatar.ReachedMoveAlongPathDestinationEvent         -= HandleAvatarReachedMoveAlongPathDestinationEvent;
			JourneyGuiMapNodeLevel.LevelButtonClickedEvent                  -= HandleShowEvent;
            GenericGuiFlyingIcon.FlightCompleteEvent           -= this.HandleIconFlightCompleteEvent;
			Energy.EnergyLoadedEvent         -= HandleEnergyLoadedEvent;
			Progression.LocalProgressionLoadedEvent -= HandleProgressionLoadedEvent;
			Progression.ServerProgressionLoadedEvent -= HandleProgressionLoadedEvent;
			UniversalGuiPowerupButton.ButtonClickedEvent -= HandlePowerupButtonClickedEvent;
			Inventory.ServerInventoryLoadedEvent -= HandleInventoryLoadedEvent;
			Inventory.LocalInventoryItemRemovedEvent -= HandleInventoryLoadedEvent;
			Inventory.VirtualProductPurchasedEvent -= HandleVirtualProductPurchasedEvent;
			Inventory.VirtualAndStoreProductsLoadedEvent -= HandleVirtualAndStoreProductsLoadedEvent;
		}

		// called by events we subscribe to
		private void HandleShowEvent(EventArgsStringStringBool args_)
		{
			m_SceneName = args_.s1;
			m_JourneyNodeName = args_.s2;
			m_HasCutscene = args_.b;
			ChangeState(State.Showing);
		}

		private void HandleAvatarReachedMoveAlongPathDestinationEvent(EventArgsJourneyGuiAvatar args_)
		{
			// Arrivals open the panel only from None or Hidden, so an avatar stopping on a node
			// never replaces an open panel or details menu.
			if (State.None == m_State || State.Hidden == m_State)
			{
				if (args_.avatar.baasId == Main.instance.user.baasId)
				{
					// Other node styles open nothing; this style check is what makes the cast
					// below valid.
					if (args_.avatar.currMapNode.style == JourneyGuiMapNode.Style.Level)
					{
						JourneyGuiMapNodeLevel levelNode = (JourneyGuiMapNodeLevel)args_.avatar.currMapNode;
						m_JourneyNodeName = levelNode.journeyNodeName;
						m_SceneName = levelNode.sceneName;
						m_HasCutscene = levelNode.hasCutscene;
						ChangeState(State.Showing);
					}
				}
			}
		}

		private void HandleIconFlightCompleteEvent(System.EventArgs args_)
		{
			// Cutscene levels raise only the cutscene event; the play sound is played only when
			// the game starts directly.
			if (m_HasCutscene)
			{
				SafeSendEvent(PlayCutsceneEvent, new EventArgsStringString(m_SceneName, m_JourneyNodeName));
			}
			else
			{
				new PoolableReference<AudioObject>(AudioController.Play(m_SfxPlay));
				SafeSendEvent(PlayGameEvent, new EventArgsStringString(m_SceneName, m_JourneyNodeName));
			}
		}

		private void HandleEnergyLoadedEvent(EventArgsUser args_)
		{
			this.UpdatePlayButtonStatus();
		}

		private void HandleProgressionLoadedEvent(EventArgsUserBoolString args_)
		{
			this.SetStatusToProgression();
		}

		private void HandlePowerupButtonClickedEvent(EventArgsInt args_)
		{
			// The event's int is cast back to a powerup style; if no spec is found, the state is
			// left as it is.
			if (GlobalConfig.instance.TryGetPowerupSpec((EvsariaHelpers.PowerupStyle) args_.i, out m_PowerupDetailsPowerupSpec))
			{
				ChangeState(State.ShowingPowerupDetails);
			}
		}

		private void HandleInventoryLoadedEvent(EventArgsUser args_)
		{
			// None also passes this check, so inventory loads that arrive before Start still
			// refresh the badges.
			if (m_State != State.Hidden)
			{
				RefreshPowerupButtons();
			}
		}

		private void HandleVirtualProductPurchasedEvent(EventArgsUser args_)
		{
			// A purchase made while the details menu is open refreshes the owned count and price,
			// then animates the owned-quantity label.
			if (m_State == State.ShowingPowerupDetails)
			{
				PopulatePowerupDetailsMenu();
				PresentationEffect.TriggerAll(m_PowerupDetailsOwnedQuantityLabel.gameObject, "IntroNewQuantityOwned");
			}
		}

		private void HandleVirtualAndStoreProductsLoadedEvent(EventArgsUser args_)
		{
			if (m_State == State.ShowingPowerupDetails)
			{
				PopulatePowerupDetailsMenu();
			}
		}

		// Our onclick event handlers
		public void OnPlayButtonPress(GameObject gob_)
		{
			PresentationEffect.HaltAll(m_PlayButton.gameObject);

			bool proceed = false;

			// Logged in with 3 energy: one is spent and play proceeds. With 0: NeedMoreEnergyEvent
			// is raised and play stops. With no known quantity: an error is logged and play stops.
			// Not logged in: play proceeds without spending energy.
			if (Main.instance.user.isFullyLoggedIn)
			{
				int energy;
				if (Main.instance.user.energy.TryGetQuantity(out energy))
				{
					if (energy > 0)
					{
						Main.instance.user.energy.ExpendEnergy();
						proceed = true;
					}
					else
					{
						SafeSendEvent(NeedMoreEnergyEvent, System.EventArgs.Empty);
					}
				}
				else
				{
					Helpers.LogError("Shouldn't get here, as the play button should be disabled until the energy is loaded and ready");
				} 
			}
			else
			{
				proceed = true;
			}

			if (proceed)
			{
				// The same duration drives both the music fade and the icon flight.
				float animTime = 1.5f;
				// Disabling play and hiding cancel blocks a second press, or a cancel, while the
				// icon is in flight.
				m_PlayButton.isEnabled = false;
				m_CancelButton.gameObject.SetActive(false);
				AudioController.StopMusic(animTime);
				// With no energy display on screen no icon flies, so the level is started here
				// without waiting for a flight.
				if (null != JourneyGui.instance.universalGuiEnergy)
				{
				// The level starts only when a flight completes, through
				// HandleIconFlightCompleteEvent.
				GenericGuiFlyingIcon icon = GenericGuiFlyingIcon.Create(m_PrefabFlyingEnergyIcon, UICamera.mainCamera.transform);
				icon.Trigger(
					JourneyGui.instance.universalGuiEnergy.GetComponent<UniversalGuiEnergy>().displayIconSprite.transform.position,
						m_PlayButtonEnergyIcon.gameObject, animTime);
				}
				else
				{
					HandleIconFlightCompleteEvent(System.EventArgs.Empty);
				}
			}
		}


		public void OnCancelButtonClick(GameObject gob_)
		{
			SafeSendEvent(CancelEvent, System.EventArgs.Empty);
			ChangeState(State.Hidden);
		}

		public void OnPowerupDetailsCancelButtonClick(GameObject gob_)
		{
			// Sets the state directly rather than through ChangeState, so leaving the details menu
			// does not rerun the Showing setup, the intro effect or ShowingEvent.
			m_State = State.Showing;
			NGUITools.SetActive(m_PowerupDetailsMenu, false);

		}

		private void OnPowerupDetailsBuyButtonClick(GameObject gob_)
		{
			Inventory inventory = Main.instance.user.inventory;
			// Buys one unit of the shown spec's product, and only once the inventory is ready.
			if (inventory.isInventoryReady)
			{
				inventory.BuyVirtualProduct(m_PowerupDetailsPowerupSpec.inventoryProductId, 1);
			}
		}

		private void UpdatePlayButtonStatus()
		{
			// The play button is active only once energy is ready; OnPlayButtonPress relies on
			// this when it reads the quantity.
			if (Main.instance.user.energy.isEnergyReady)
			{
	            m_PlayButton.gameObject.SetActive(true);
			}
			else
			{
	            m_PlayButton.gameObject.SetActive(false);
			}
		}

		private void UpdateStars(int numStars_)
		{
			// With 5 sprites and 2 stars, sprites 0 and 1 show and sprites 2 to 4 hide; a count of
			// 0 or less hides every sprite.
			for (int i = 0; i<m_StarSprites.Length; i++)
			{
				if (i < numStars_)
				{
					NGUITools.SetActive(m_StarSprites[i].gameObject, true);
				}
				else
				{
					NGUITools.SetActive(m_StarSprites[i].gameObject, false);
				}
			}
		}

		private void UpdateScore(int score_)
		{
			// With comma grouping, 12345 becomes "12,345"; a score of zero or less shows "---"
			// instead.
			if (score_ > 0)
			{
				m_ScoreValueLabel.text = string.Format("{0:#,###0}", score_);
			}
			else
			{
				m_ScoreValueLabel.text = "---";
			}
		}

		private void SetStatusToProgression()
		{
			// Skipped while hidden; the Showing transition calls this again.
			if (m_State != State.Hidden)
			{
				// The as cast turns a missing or non-level entry into null; null and incomplete
				// entries both show zero stars and "---".
				ProgressionJourneyEntryLevel entry = Main.instance.user.progression.FindEntryByNodeName(m_JourneyNodeName) as ProgressionJourneyEntryLevel;
				if (entry != null && entry.isComplete)
				{
					UpdateStars(entry.starRating);
					UpdateScore(entry.totalScore);
				}
				else
				{
					UpdateStars(0);
					UpdateScore(0);
				}

				// Specs are assigned to slots first, then each visible button updates its badge
				// count.
				PopulatePowerupButtons();
				RefreshPowerupButtons();
			}
		}

		private void PopulatePowerupButtons()
		{					
			// User's unlocked powerups are showing badges with their quantity on the buttons, but those that they haven't unlocked we show with
			// the golden lock on them.
			var unlockedSpecs = Main.instance.user.progression.GetUnlockedPowerupSpecs();
			// Slot i gets the i-th unlocked spec. With 4 slots and 2 unlocked specs, slots 0 and 1
			// show buttons and slots 2 and 3 show locks. A null list locks every slot.
			for (int i=0; i<m_Powerups.Length; i++)
			{
				if (unlockedSpecs != null && i < unlockedSpecs.Count)
				{
					// So the player has an unlocked powerup in this slot
					if (m_Powerups[i].powerupButton != null)
					{
						m_Powerups[i].powerupButton.InitializeWithPowerupSpec(unlockedSpecs[i]);
						NGUITools.SetActive(m_Powerups[i].powerupButton.gameObject, true);
					}

					NGUITools.SetActive(m_Powerups[i].lockSprite.gameObject, false);
				}
				else
				{
					// Not unlocked
					if (m_Powerups[i].powerupButton != null)
					{
						NGUITools.SetActive(m_Powerups[i].powerupButton.gameObject, false);
					}
					NGUITools.SetActive(m_Powerups[i].lockSprite.gameObject, true);
				}
			}
		}

		private void RefreshPowerupButtons()
		{
			// Ask each button to update it's badge quantity.  Wish we could seed it to PopulatePowerupButtons(), but at least the first 
			// answer that they'll give might be wrong if inventory hasn't loaded yet.
			for (int i=0; i<m_Powerups.Length; i++)
			{
				if (m_Powerups[i].powerupButton != null)
				{
					m_Powerups[i].powerupButton.RefreshBadgeQuantity();
				}
			}
		}

		private void PopulatePowerupDetailsMenu()
		{
			if (m_PowerupDetailsPowerupSpec == null)
			{
				return;
			}

			// data from the powerup spec and user inventory
			m_PowerupDetailsNameLabel.text = m_PowerupDetailsPowerupSpec.friendlyName;
			m_PowerupDetailsDescLabel.text = m_PowerupDetailsPowerupSpec.friendlyDescription;
			m_PowerupDetailsIcon.spriteName = m_PowerupDetailsPowerupSpec.spriteName;
			
			int quantity = 0;
			// If a lookup fails, its labels keep whatever text they already had.
			if (Main.instance.user.inventory.TryGetInventoryItemQuantity(m_PowerupDetailsPowerupSpec.inventoryItemId, out quantity))
			{
				m_PowerupDetailsOwnedQuantityLabel.text = quantity.ToString();
			}

			// data from store product
			int price = -1;
			int rewardQuantity = 0;
			if (Main.instance.user.inventory.TryGetVirtualProductCoinPriceAndRewardQuantity(m_PowerupDetailsPowerupSpec.inventoryProductId, out price, out rewardQuantity))
			{
				m_PowerupDetailsPriceLabel.text = price.ToString();
				m_PowerupDetailsPurchaseQuantityLabel.text = rewardQuantity.ToString();
			}
		}

		private void Start()
		{
			// When m_State is still None, Hidden is a real change, so the anchor is deactivated.
			RefreshPowerupButtons();
			ChangeState(State.Hidden);
		}
		

		private bool ChangeState (State state_)
		{
			// Returns true only when the state changes; asking for the current state does nothing
			// and returns false.
			if (m_State != state_)
			{
				m_State = state_;
				
				switch (m_State)
				{
				case State.Hidden:
	            	NGUITools.SetActive(m_Anchor.gameObject, false);
	            	break;
					
	            case State.Showing:
		           	NGUITools.SetActive(m_Anchor.gameObject, true);
					// Entering Showing always closes the details menu, and fills the title and
					// description before progression data and the intro effect.
					NGUITools.SetActive(m_PowerupDetailsMenu, false);

					m_TitleLabel.text = EvsariaHelpers.FriendlyLevelName(m_JourneyNodeName);
					m_DescLabel.text = EvsariaHelpers.ObjectiveDescriptionFromSceneName(m_SceneName);
		           	UpdatePlayButtonStatus();
		           	SetStatusToProgression();
					PresentationEffect.TriggerAll(m_Anchor.gameObject, "Intro");
					
					SafeSendEvent(ShowingEvent, System.EventArgs.Empty);
	            	break;
					
					
				case State.ShowingPowerupDetails:
			       	NGUITools.SetActive(m_Anchor.gameObject, true);
					NGUITools.SetActive(m_PowerupDetailsMenu, true);
					PopulatePowerupDetailsMenu();
					PresentationEffect.TriggerAll(m_PowerupDetailsMenu, "IntroPowerupDetailsMenu");
	            	break;
				}
				return(true);
			}
			return(false);
		}

	}
}
