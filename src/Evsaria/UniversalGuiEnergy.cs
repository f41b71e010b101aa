/*
 * Drives an energy widget with two layers: a small display showing the current energy count and
 * regeneration timer, and a menu that adds a buy button for the "energy_small" virtual product.
 * Static inventory, energy and objective events reach handlers that refresh the labels and switch
 * states, and ChangeState turns the matching anchors on or off. UpdateQuantityLabels and
 * UpdateMenuBuyButton both set the buy button's enabled flag, so when both run, the later
 * UpdateMenuBuyButton call decides it. Update repaints the timer every frame while either layer is
 * shown.
 */
using System;
using System.Text;
using UnityEngine;

namespace Evsaria
{
    public class UniversalGuiEnergy : MonoBehaviour
    {
        /// <summary>
        /// None is the default value of m_State before Start moves to ShowingDisplay, so that first
        /// ChangeState call always counts as a change.
        /// </summary>
        public enum State
        {
            None = 0,
            Hidden,
            ShowingDisplay,
            ShowingMenu,
        }

        State m_State;

        [SerializeField] UIAnchor m_DisplayAnchor;
        [SerializeField] UISprite m_DisplayIconSprite;
        [SerializeField] UILabel m_DisplayQuantityLabel;
        [SerializeField] UIButton m_DisplayButton;
        [SerializeField] UILabel m_DisplayTimerLabel;

        [SerializeField] UIAnchor m_MenuAnchor;
        [SerializeField] UIButton m_MenuBuyButton;
        [SerializeField] UILabel m_MenuBuyButtonLabel;
        [SerializeField] UILabel m_MenuBuyButtonQuantityLabel;
        [SerializeField] UILabel m_MenuBuyButtonCoinPriceLabel;
        [SerializeField] UISprite m_MenuBuyButtonCoinSprite;
        [SerializeField] UILabel m_MenuQuantityLabel;
        [SerializeField] UILabel m_MenuTimerLabel;
        [SerializeField] UILabel m_MenuTimerDescLabel;

        /// <summary>
        /// Reused for the timer text every frame, so no new builder is allocated each time; a
        /// capacity of 12 fits strings such as "+1 in 04:07".
        /// </summary>
        StringBuilder m_TimerStringBuilder = new StringBuilder(12);

        public UISprite displayIconSprite { get { return m_DisplayIconSprite; } }

        // MonoBehaviour methods.
        void OnEnable()
        {
            // These events are static, so the handlers are attached only while the component is
            // enabled and detached in OnDisable; without that, a disabled or destroyed widget
            // would still be called back.
            Lanviria.Inventory.VirtualAndStoreProductsLoadedEvent += HandleVirtualAndStoreProductsLoadedEvent;
            Lanviria.Inventory.VirtualProductPurchasedEvent += HandleVirtualProductPurchasedEvent;
            Lanviria.Energy.EnergyLoadedEvent += HandleUpdateEnergyEvent;
            Lanviria.Energy.EnergyExpendRequestedEvent += HandleEnergyExpendRequestedEvent;
            JourneyGuiObjective.NeedMoreEnergyEvent += HandleNeedMoreEnergyEvent;
        }
        void OnDisable()
        {
            Lanviria.Inventory.VirtualAndStoreProductsLoadedEvent -= HandleVirtualAndStoreProductsLoadedEvent;
            Lanviria.Inventory.VirtualProductPurchasedEvent -= HandleVirtualProductPurchasedEvent;
            Lanviria.Energy.EnergyLoadedEvent -= HandleUpdateEnergyEvent;
            Lanviria.Energy.EnergyExpendRequestedEvent -= HandleEnergyExpendRequestedEvent;
            JourneyGuiObjective.NeedMoreEnergyEvent -= HandleNeedMoreEnergyEvent;
        }
        void HandleVirtualAndStoreProductsLoadedEvent(Lanviria.EventArgsUser args_)
        {
            UpdateMenuBuyButton();
        }
        void HandleVirtualProductPurchasedEvent(Lanviria.EventArgsUser args_)
        {
            // A purchase plays the "Bloop" effect on the count, refreshes both labels and the buy
            // button, and closes the menu back to the display.
            Lanviria.PresentationEffect.TriggerAll(m_DisplayQuantityLabel.gameObject, "Bloop");

            UpdateQuantityLabels();
            UpdateMenuBuyButton();
            ChangeState(State.ShowingDisplay);
        }
        void HandleUpdateEnergyEvent(Lanviria.EventArgsUser args_)
        {
            UpdateQuantityLabels();
            UpdateMenuBuyButton();
        }
        void HandleNeedMoreEnergyEvent(EventArgs args_)
        {
            ChangeState(State.ShowingMenu);
        }
        /// <summary>
        /// Shows the count one lower and disables both buttons as soon as a spend is requested. The
        /// next HandleUpdateEnergyEvent or state change redraws through
        /// UpdateQuantityLabels(false), which shows the real count and enables the buttons again
        /// when the count can be read.
        /// </summary>
        void HandleEnergyExpendRequestedEvent(Lanviria.EventArgsUser args_)
        {
            UpdateQuantityLabels(true);
        }

        public void OnDisplayButtonClick(GameObject gob_)
        {
            ChangeState(State.ShowingMenu);
        }
        void UpdateQuantityLabels()
        {
            UpdateQuantityLabels(false);
        }
        /// <summary>
        /// The display label is formatted and the menu label copies its text. "{0:#,###0}" groups
        /// thousands, so 12345 shows as "12,345" and 0 shows as "0". With isShowAsMinusOne_, a
        /// count of 5 shows "4". When energy isn't ready or the count can't be read, both labels
        /// show "Loading..." and both buttons are disabled.
        /// </summary>
        void UpdateQuantityLabels(bool isShowAsMinusOne_)
        {
            if (Main.instance.user.energy.isEnergyReady)
            {
                int quantity = 0;
                if (Main.instance.user.energy.TryGetQuantity(out quantity))
                {
                    if (isShowAsMinusOne_)
                    {
                        m_DisplayButton.isEnabled = false;
                        m_DisplayQuantityLabel.text = String.Format("{0:#,###0}", quantity - 1);
                        m_MenuBuyButton.isEnabled = false;
                        m_MenuQuantityLabel.text = m_DisplayQuantityLabel.text;
                    }
                    else
                    {
                        m_DisplayButton.isEnabled = true;
                        m_DisplayQuantityLabel.text = String.Format("{0:#,###0}", quantity);
                        m_MenuBuyButton.isEnabled = true;
                        m_MenuQuantityLabel.text = m_DisplayQuantityLabel.text;
                    }
                }
                else
                {
                    m_DisplayButton.isEnabled = false;
                    m_DisplayQuantityLabel.text = "Loading...";
                    m_MenuBuyButton.isEnabled = false;
                    m_MenuQuantityLabel.text = m_DisplayQuantityLabel.text;
                }
            }
            else
            {
                m_DisplayButton.isEnabled = false;
                m_DisplayQuantityLabel.text = "Loading...";
                m_MenuBuyButton.isEnabled = false;
                m_MenuQuantityLabel.text = m_DisplayQuantityLabel.text;
            }
        }
        /// <summary>
        /// Uses only the Minutes and Seconds parts of the remaining span, so 4 min 7 s renders as
        /// "+1 in 04:07" and any hours part is not shown. The builder is cleared before each
        /// format. When no regeneration time is available, all three timer labels are hidden,
        /// including the menu's description label.
        /// </summary>
        void UpdateTimerLabels()
        {
            TimeSpan timeSpanRemainingSinceServerTime;
            if (Main.instance.user.energy.TryGetRegeneratingTimeSpanRemaining(out timeSpanRemainingSinceServerTime))
            {
                m_TimerStringBuilder.Length = 0;
                m_TimerStringBuilder.AppendFormat("+1 in {0:00}:{1:00}", timeSpanRemainingSinceServerTime.Minutes, timeSpanRemainingSinceServerTime.Seconds);

                m_DisplayTimerLabel.gameObject.SetActive(true);
                m_DisplayTimerLabel.text = m_TimerStringBuilder.ToString();

                m_MenuTimerDescLabel.gameObject.SetActive(true);
                m_MenuTimerLabel.gameObject.SetActive(true);
                m_MenuTimerLabel.text = m_TimerStringBuilder.ToString();
            }
            else
            {
                m_MenuTimerDescLabel.gameObject.SetActive(false);
                m_DisplayTimerLabel.gameObject.SetActive(false);
                m_MenuTimerLabel.gameObject.SetActive(false);
            }
        }

        public void OnMenuCancelButtonClick(GameObject gob_)
        {
            ChangeState(State.ShowingDisplay);
        }
        public void OnMenuBuyButtonClick(GameObject gob_)
        {
            BuyEnergy();
        }
        /// <summary>
        /// The purchase request goes out only when both inventory and energy are ready; otherwise
        /// the click does nothing. The result arrives through HandleVirtualProductPurchasedEvent.
        /// </summary>
        void BuyEnergy()
        {
            Lanviria.Inventory inventory = Main.instance.user.inventory;
            if (inventory.isInventoryReady &&
                Main.instance.user.energy.isEnergyReady)
            {
                inventory.BuyVirtualProduct("energy_small", 1);
            }
        }
        /// <summary>
        /// didWork records whether the ready branch ran; if it didn't, the button falls back to a
        /// disabled "Loading..." state with quantity, price and coin hidden. In the ready branch
        /// the quantity and price labels are shown either way, with whatever the lookup wrote to
        /// its out parameters, and the button is enabled only when the lookup succeeds.
        /// </summary>
        void UpdateMenuBuyButton()
        {
            bool didWork = false;

            if (Main.instance.user.inventory.areVirtualAndStoreProductsReady &&
                Main.instance.user.energy.isEnergyReady)
            {
                int coinPrice = -1;
                int rewardQuantity = -1;
                if (Main.instance.user.inventory.TryGetVirtualProductCoinPriceAndRewardQuantity("energy_small", out coinPrice, out rewardQuantity))
                {
                    m_MenuBuyButton.isEnabled = true;
                }
                else
                {
                    m_MenuBuyButton.isEnabled = false;
                }

                m_MenuBuyButtonLabel.text = "Buy   for";
                m_MenuBuyButtonQuantityLabel.gameObject.SetActive(true);
                m_MenuBuyButtonQuantityLabel.text = rewardQuantity.ToString();
                m_MenuBuyButtonCoinPriceLabel.gameObject.SetActive(true);
                m_MenuBuyButtonCoinPriceLabel.text = coinPrice.ToString();
                m_MenuBuyButtonCoinSprite.gameObject.SetActive(true);

                didWork = true;
            }

            if (!didWork)
            {
                m_MenuBuyButton.isEnabled = false;
                m_MenuBuyButtonLabel.text = "Loading...";
                m_MenuBuyButtonQuantityLabel.gameObject.SetActive(false);
                m_MenuBuyButtonCoinPriceLabel.gameObject.SetActive(false);
                m_MenuBuyButtonCoinSprite.gameObject.SetActive(false);
            }
        }

        // MonoBehaviour methods.
        void Start()
        {
            ChangeState(State.ShowingDisplay);
        }
        void Update()
        {
            if (m_State == State.ShowingDisplay || m_State == State.ShowingMenu)
            {
                UpdateTimerLabels();
            }
        }
        /// <summary>
        /// Returns false and does nothing when already in state_. For example, a second
        /// NeedMoreEnergyEvent while the menu is open doesn't replay the "Intro" effect or refresh
        /// the labels again.
        /// </summary>
        bool ChangeState(State state_)
        {
            if (m_State != state_)
            {
                m_State = state_;

                switch (m_State)
                {
                    case State.Hidden:
                        {
                            // Only the display anchor is switched off here; the menu anchor keeps
                            // its current active flag.
                            NGUITools.SetActive(m_DisplayAnchor.gameObject, false);
                        }
                        break;

                    case State.ShowingDisplay:
                        {
                            NGUITools.SetActive(m_DisplayAnchor.gameObject, true);
                            NGUITools.SetActive(m_MenuAnchor.gameObject, false);
                            UpdateQuantityLabels();
                        }
                        break;

                    case State.ShowingMenu:
                        {
                            NGUITools.SetActive(m_DisplayAnchor.gameObject, true);
                            NGUITools.SetActive(m_MenuAnchor.gameObject, true);
                            UpdateQuantityLabels();
                            UpdateMenuBuyButton();
                            Lanviria.PresentationEffect.TriggerAll(this.gameObject, "Intro");

                            // If products aren't loaded yet, a fetch is started.
                            // HandleVirtualAndStoreProductsLoadedEvent then replaces the
                            // "Loading..." state that UpdateMenuBuyButton just set.
                            if (!Main.instance.user.inventory.areVirtualAndStoreProductsReady)
                            {
                                Main.instance.user.inventory.FetchVirtualAndStoreProductsFromServer();
                            }
                        }
                        break;
                }

                return true;
            }

            return false;
        }
    }
}
