/*
 * Runs the in-game powerup HUD: a row of powerup buttons plus a purchase menu for when the player
 * has none of a powerup left. Game, level and tutorial events switch between Hidden and
 * ShowingButtons, and a level load fills the button slots from the user's unlocked powerup specs.
 * A button click reaches UsePowerup, which stores the powerup's spec in m_CurrentPowerupSpec. It
 * then spends one inventory item if the ball accepts the powerup, or opens the menu when the
 * quantity is zero. The menu reads that shared spec for its labels and purchase. A purchase
 * reported while the menu is open uses the powerup at once and returns to the buttons.
 */
using System;
using UnityEngine;

using Lanviria;

namespace Evsaria
{
    public class HudGuiPowerups : MonoBehaviour
    {
        /// <summary>
        /// Prefix for the error messages logged by UsePowerup.
        /// </summary>
        private static readonly string TAG = typeof(HudGuiPowerups).Name;

        /// <summary>
        /// Generic single-argument delegate for the static events below.
        /// </summary>
        public delegate void HudGuiPowerupsEventHandler<T>(T args_);

        /// <summary>
        /// NeedMorePowerupsEvent is raised from ChangeState on each entry into ShowingMenu, so it
        /// fires only when the state actually changes.
        /// </summary>
        public static event HudGuiPowerupsEventHandler<EventArgs> NeedMorePowerupsEvent;                  //called when the player runs out of powerups
        public static event HudGuiPowerupsEventHandler<EventArgs> CanceledNeedMorePowerupsEvent;          //called when the player decides not to buy more of the powerup
        public static event HudGuiPowerupsEventHandler<EventArgs> PurchasedMorePowerupsEvent;             //called when the player buys more of the powerup

        //--------------------------------------------------------------
        // Public Types
        public enum State
        {
            /// <summary>
            /// Default value, so the first ChangeState call, from Start, always applies.
            /// </summary>
            None,

            Hidden,
            ShowingButtons,
            /// <summary>
            /// In this state the buttons stay active behind the menu.
            /// </summary>
            ShowingMenu
        }

        //--------------------------------------------------------------
        // Private Vars
        private State m_State;

        [SerializeField]
        private UIAnchor m_ButtonsAnchor;

        [SerializeField]
        private UIAnchor m_MenuAnchor;

        [SerializeField]
        private UILabel m_MenuPriceLabel;

        [SerializeField]
        private UILabel m_MenuQuantityLabel;

        [SerializeField]
        private UILabel m_MenuPowerupNameLabel;

        [SerializeField]
        private UILabel m_MenuPowerupDescriptionLabel;

        [SerializeField]
        private UISprite m_MenuPowerupIcon;

        /// <summary>
        /// Ordered slots filled by index from the unlocked powerup specs; slots beyond the number
        /// of specs are hidden.
        /// </summary>
        [SerializeField]
        private UniversalGuiPowerupButton[] m_UniversalGuiPowerupButtons;

        /// <summary>
        /// Null until the first UsePowerup call reaches the spec lookup. It is then shared by
        /// PopulateMenu, the buy button and the purchase handler, which all act on the last powerup
        /// the player tried.
        /// </summary>
        private PowerupSpec m_CurrentPowerupSpec;

        //--------------------------------------------------------------

        //--------------------------------------------------------------
        // Private Methods

        protected void SafeSendEvent<T>(HudGuiPowerupsEventHandler<T> event_, T args_)
        {
            // Same null-tolerant raise as in the pause HUD: without subscribers the event is null
            // and nothing is called.
            if (event_ != null) event_(args_);
        }

        //--------------------------------------------------------------

        //--------------------------------------------------------------
        // Unity Monobehaviour Methods
        private void OnEnable()
        {
            // Each subscription has a matching removal in OnDisable, so the static events hold no
            // reference to a disabled component.
            Game.ShowingBoardEvent += new Game.GameEventHandler<EventArgs>(HandleShowEvent);
            // This event carries EventArgsBool, so it needs the HandleHideEvent overload that
            // takes that type.
            Game.ShowingGameOverEvent += new Game.GameEventHandler<EventArgsBool>(HandleHideEvent);
            Level.LevelLoadedEvent += new Level.LevelEventHandler<EventArgs>(HandleLevelLoadedEvent);
            UniversalGuiPowerupButton.ButtonClickedEvent += new UniversalGuiPowerupButton.UniversalGuiPowerupButtonEventHandler<EventArgsInt>(HandlePowerupButtonClickedEvent);
            Inventory.VirtualProductPurchasedEvent += new Inventory.InventoryEventHandler<EventArgsUser>(HandleVirtualProductPurchasedEvent);
            Inventory.VirtualAndStoreProductsLoadedEvent += new Inventory.InventoryEventHandler<EventArgsUser>(HandleVirtualAndStoreProductsLoadedEvent);
            HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtueScoring.StartedExplainingScoringEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueScoring.FinishedExplainingScoringEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtueMultiplierTimedOut.StartedExplainingMultiplierTimedOutEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtueMultiplierSuspended.StartedExplainingMultiplierSuspendedEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtuePinValues.StartedExplainingPinValuesEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtuePinValues.FinishedExplainingPinValuesEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtueThrusterMeter.StartedExplainingThrusterMeterEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueThrusterMeter.FinishedExplainingThrusterMeterEvent += new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
        }

        private void OnDisable()
        {
            // Mirror of OnEnable; removal with a new delegate works because delegates compare by
            // target and method.
            Game.ShowingBoardEvent -= new Game.GameEventHandler<EventArgs>(HandleShowEvent);
            Game.ShowingGameOverEvent -= new Game.GameEventHandler<EventArgsBool>(HandleHideEvent);
            Level.LevelLoadedEvent -= new Level.LevelEventHandler<EventArgs>(HandleLevelLoadedEvent);
            UniversalGuiPowerupButton.ButtonClickedEvent -= new UniversalGuiPowerupButton.UniversalGuiPowerupButtonEventHandler<EventArgsInt>(HandlePowerupButtonClickedEvent);
            Inventory.VirtualProductPurchasedEvent -= new Inventory.InventoryEventHandler<EventArgsUser>(HandleVirtualProductPurchasedEvent);
            Inventory.VirtualAndStoreProductsLoadedEvent -= new Inventory.InventoryEventHandler<EventArgsUser>(HandleVirtualAndStoreProductsLoadedEvent);
            HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtueScoring.StartedExplainingScoringEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueScoring.FinishedExplainingScoringEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtueMultiplierTimedOut.StartedExplainingMultiplierTimedOutEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtueMultiplierSuspended.StartedExplainingMultiplierSuspendedEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtuePinValues.StartedExplainingPinValuesEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtuePinValues.FinishedExplainingPinValuesEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
            HudGuiFtueThrusterMeter.StartedExplainingThrusterMeterEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleHideEvent);
            HudGuiFtueThrusterMeter.FinishedExplainingThrusterMeterEvent -= new HudGuiFtue.HudGuiFtueEventHandler<EventArgs>(HandleShowEvent);
        }

        private void HandleShowEvent(EventArgs args_)
        {
            ChangeState(State.ShowingButtons);
        }

        private void HandleHideEvent(EventArgs args_)
        {
            ChangeState(State.Hidden);
        }

        /// <summary>
        /// The overload exists only to match the EventArgsBool delegate; the bool is ignored.
        /// </summary>
        private void HandleHideEvent(EventArgsBool args_)
        {
            ChangeState(State.Hidden);
        }

        private void HandleLevelLoadedEvent(EventArgs args_)
        {
            // Slots are initialized first so the badge refresh reads the specs of the newly loaded
            // level.
            PopulatePowerupButtons();
            RefreshPowerupButtons();
        }

        private void HandleVirtualProductPurchasedEvent(EventArgsUser args_)
        {
            // While the menu is open, any reported virtual product purchase counts as buying the
            // missing powerup. If the quantity is still zero, UsePowerup asks for ShowingMenu,
            // which is a no-op, and the next line then closes the menu anyway.
            if (m_State == State.ShowingMenu)
            {
                SafeSendEvent(PurchasedMorePowerupsEvent, EventArgs.Empty);
                UsePowerup(m_CurrentPowerupSpec.powerupStyle);
                ChangeState(State.ShowingButtons);
            }
            // Badge counts are refreshed after every purchase, whatever the state.
            RefreshPowerupButtons();
        }

        private void HandleVirtualAndStoreProductsLoadedEvent(EventArgsUser args_)
        {
            if (m_State == State.ShowingMenu)
            {
                // Refills the open menu once product data has loaded, since the price lookup in
                // PopulateMenu may only succeed then.
                PopulateMenu();
            }

            RefreshPowerupButtons();
        }

        private void HandlePowerupButtonClickedEvent(EventArgsInt args_)
        {
            // The integer from the button is cast to PowerupStyle without a range check; a style
            // with no spec ends in the error logged by UsePowerup.
            UsePowerup((EvsariaHelpers.PowerupStyle)args_.i);
        }

        /// <summary>
        /// Cancelling raises the event and drops back to the buttons without using any powerup.
        /// </summary>
        private void OnMenuCancelButtonClick(GameObject gob_)
        {
            SafeSendEvent(CanceledNeedMorePowerupsEvent, EventArgs.Empty);
            ChangeState(State.ShowingButtons);
        }

        private void OnMenuBuyButtonClick(GameObject gob_)
        {
            // If the inventory isn't ready, the click does nothing. This method changes no state;
            // closing the menu happens in HandleVirtualProductPurchasedEvent when Inventory
            // reports a purchase.
            var inventory = Main.instance.user.inventory;
            if (inventory.isInventoryReady)
            {
                inventory.BuyVirtualProduct(m_CurrentPowerupSpec.inventoryProductId, 1);
            }
        }

        private void PopulatePowerupButtons()
        {
            // When the level offers no powerups, every slot is hidden.
            if (Level.instance.isPowerupsAvailable)
            {
                var powerupSpecs = Main.instance.user.progression.GetUnlockedPowerupSpecs();
                for (int i = 0; i < m_UniversalGuiPowerupButtons.Length; ++i )
                {
                    // With 2 unlocked specs and 4 slots, slots 0 and 1 are initialized and shown
                    // and slots 2 and 3 are hidden; a null spec list hides every slot.
                    if (powerupSpecs != null && i < powerupSpecs.Count)
                    {
                        if (m_UniversalGuiPowerupButtons[i] != null)
                        {
                            m_UniversalGuiPowerupButtons[i].InitializeWithPowerupSpec(powerupSpecs[i]);
                            NGUITools.SetActive(m_UniversalGuiPowerupButtons[i].gameObject, true);
                        }
                    }
                    else // No more powerups in spec for this level, hide the button
                    {
                        NGUITools.SetActive(m_UniversalGuiPowerupButtons[i].gameObject, false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < m_UniversalGuiPowerupButtons.Length; ++i)
                {
                    NGUITools.SetActive(m_UniversalGuiPowerupButtons[i].gameObject, false);
                }
            }
        }

        private void RefreshPowerupButtons()
        {
            for (int i = 0; i < m_UniversalGuiPowerupButtons.Length; ++i)
            {
                // Every slot is refreshed, hidden ones included.
                m_UniversalGuiPowerupButtons[i].RefreshBadgeQuantity();
            }
        }

        private void PopulateMenu()
        {
            // With no spec yet, the menu keeps its previous labels.
            if (m_CurrentPowerupSpec == null) return;

            m_MenuPowerupNameLabel.text = m_CurrentPowerupSpec.friendlyName;
            m_MenuPowerupDescriptionLabel.text = m_CurrentPowerupSpec.friendlyDescription;
            m_MenuPowerupIcon.spriteName = m_CurrentPowerupSpec.spriteName;

            var coinPrice = -1;
            var count = 0;
            // If the price lookup fails, the price and quantity labels keep whatever text they had
            // before.
            if (Main.instance.user.inventory.TryGetVirtualProductCoinPriceAndRewardQuantity(m_CurrentPowerupSpec.inventoryProductId, out coinPrice, out count))
            {
                m_MenuPriceLabel.text = coinPrice.ToString();
                m_MenuQuantityLabel.text = count.ToString();;
            }
        }

        private void UsePowerup(EvsariaHelpers.PowerupStyle style_)
        {
            // With no ball, or a dying one, the click is ignored entirely and m_CurrentPowerupSpec
            // is left unchanged.
            if (Game.instance.ball != null && !Game.instance.ball.isDying)
            {
                // The spec is stored before the login and quantity checks, so a menu opened below
                // shows this powerup.
                if (!GlobalConfig.instance.TryGetPowerupSpec(style_, out m_CurrentPowerupSpec))
                {
                    Helpers.LogError(TAG + ": tried to use a powerup that doesn't have a PowerupSpec");
                    return;
                }

                // A user who isn't fully logged in gets no effect and no log.
                if (Main.instance.user.isFullyLoggedIn)
                {
                    var inventory = Main.instance.user.inventory;
                    var quantity = -1;
                    // A failed quantity lookup is reported as the inventory not being ready.
                    if (inventory.TryGetInventoryItemQuantity(m_CurrentPowerupSpec.inventoryItemId, out quantity))
                    {
                        // A quantity above zero tries the powerup; zero or less opens the purchase
                        // menu instead.
                        if (quantity > 0)
                        {
                            // The item is removed only when the ball accepts the powerup; a
                            // refusal costs nothing.
                            if (Game.instance.ball != null && Game.instance.ball.AttemptUsePowerup(m_CurrentPowerupSpec.ballModifierStyle))
                            {
                                inventory.RemoveInventoryItem(m_CurrentPowerupSpec.inventoryItemId, 1);
                                RefreshPowerupButtons();
                            }
                        }
                        else
                        {
                            ChangeState(State.ShowingMenu);
                        }
                    }
                    else
                    {
                        Helpers.LogError(TAG + ": UsePowerup - inventory isn't ready");
                    }
                }
            }
        }

        void Start()
        {
            // Fills the slots once at start, before hiding; a later level load fills them again.
            PopulatePowerupButtons();
            ChangeState(State.Hidden);
        }

        //--------------------------------------------------------------

        //--------------------------------------------------------------
        // Private Methods
        private bool ChangeState(State state_)
        {
            // Repeated requests for the current state do nothing, so effects and events fire only
            // on real transitions.
            if (m_State != state_)
            {
                m_State = state_;
                switch (m_State)
                {
                    case State.Hidden:
                        NGUITools.SetActiveSelf(m_ButtonsAnchor.gameObject, false);
                        NGUITools.SetActiveSelf(m_MenuAnchor.gameObject, false);
                        break;
                    case State.ShowingButtons:
                        NGUITools.SetActiveSelf(m_ButtonsAnchor.gameObject, true);
                        // Badge counts are refreshed each time the buttons become visible.
                        RefreshPowerupButtons();
                        NGUITools.SetActiveSelf(m_MenuAnchor.gameObject, false);
                        break;
                    case State.ShowingMenu:
                        NGUITools.SetActiveSelf(m_ButtonsAnchor.gameObject, true);
                        NGUITools.SetActiveSelf(m_MenuAnchor.gameObject, true);
                        // The menu is filled before its intro effect and NeedMorePowerupsEvent, so
                        // listeners see it complete.
                        PopulateMenu();
                        Lanviria.PresentationEffect.TriggerAll(m_MenuAnchor.gameObject, "IntroMenu");
                        SafeSendEvent(NeedMorePowerupsEvent, EventArgs.Empty);
                        break;
                }

                // True only on a real change; callers in this class ignore the result.
                return true;
            }

            return false;
        }

        //--------------------------------------------------------------
    }

} // namespace Evsaria
