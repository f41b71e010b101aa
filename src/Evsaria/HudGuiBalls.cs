/*
 * Shows the remaining-ball counter on the HUD and, when the game reports that the player is out of
 * balls, a purchase menu for the "balls_small" virtual product. ChangeState drives both anchors:
 * Hidden turns both off, ShowingBalls shows only the counter, and ShowingMenu shows both. Entering
 * ShowingMenu also fills the menu's price and quantity, plays its intro effect and raises
 * NeedMoreBallsEvent. Static game, inventory, tutorial and game-over events move it between
 * states; they are subscribed in OnEnable and removed in OnDisable. The static events it raises
 * let other code react to the menu opening, being cancelled or being paid for.
 */
using System;
using UnityEngine;

namespace Evsaria
{
public class HudGuiBalls : MonoBehaviour
{
	public enum State
	{
		None,
		Hidden,
		ShowingBalls,
		ShowingMenu
	}

	public delegate void HudGuiBallsEventHandler<T>(T args_);

	/// <summary>
	/// Raised each time the menu opens, from ChangeState on entering ShowingMenu.
	/// </summary>
	public static event HudGuiBallsEventHandler<EventArgs> NeedMoreBallsEvent;

	/// <summary>
	/// Raised by the menu's cancel button. This class does not leave the menu itself when it fires.
	/// </summary>
	public static event HudGuiBallsEventHandler<EventArgs> CanceledNeedMoreBallsEvent;

	/// <summary>
	/// Raised only when a virtual product purchase completes while the menu is open, just before
	/// the switch back to ShowingBalls.
	/// </summary>
	public static event HudGuiBallsEventHandler<EventArgs> PurchasedMoreBallsEvent;

	private State m_State;

	[SerializeField]
	private UIAnchor m_BallsAnchor;

	[SerializeField]
	private UILabel m_BallsLabel;

	[SerializeField]
	private UIAnchor m_MenuAnchor;

	[SerializeField]
	private UILabel m_MenuPriceLabel;

	[SerializeField]
	private UILabel m_MenuQuantityLabel;

	/// <summary>
	/// Invokes the event only when it has subscribers, so raising an event nobody listens to does
	/// nothing instead of throwing.
	/// </summary>
	protected void SafeSendEvent<T>(HudGuiBallsEventHandler<T> event_, T args_)
	{
		if (event_ != null)
		{
			event_(args_);
		}
	}

	/// <summary>
	/// Each subscription here is paired with a removal in OnDisable. Keep the two lists in step so
	/// the static events do not keep calling a disabled HUD.
	/// </summary>
	private void OnEnable()
	{
		Game.ShowingBoardEvent += HandleShowEvent;
		Game.ShowingGameOverStartedEvent += HandleHideEvent;
		Game.GainBallEvent += HandleGainBallEvent;
		Game.ExpendBallEvent += HandleExpendBallEvent;
		Game.ShowingOutOfBallsEvent += HandleOutOfBallsEvent;
		Lanviria.Inventory.VirtualProductPurchasedEvent += HandleVirtualProductPurchasedEvent;
		Lanviria.Inventory.VirtualAndStoreProductsLoadedEvent += HandleVirtualAndStoreProductsLoadedEvent;
		HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent += HandleHideEvent;
		HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent += HandleShowEvent;
		HudGuiFtueScoring.StartedExplainingScoringEvent += HandleHideEvent;
		HudGuiFtueScoring.FinishedExplainingScoringEvent += HandleShowEvent;
		HudGuiFtueMultiplierTimedOut.StartedExplainingMultiplierTimedOutEvent += HandleHideEvent;
		HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent += HandleShowEvent;
		HudGuiFtueMultiplierSuspended.StartedExplainingMultiplierSuspendedEvent += HandleHideEvent;
		HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent += HandleShowEvent;
		HudGuiFtuePinValues.StartedExplainingPinValuesEvent += HandleHideEvent;
		HudGuiFtuePinValues.FinishedExplainingPinValuesEvent += HandleShowEvent;
		HudGuiFtueThrusterMeter.StartedExplainingThrusterMeterEvent += HandleHideEvent;
		HudGuiFtueThrusterMeter.FinishedExplainingThrusterMeterEvent += HandleShowEvent;
		HudGuiGameOver.ShowingFailureEvent += HandleHideEvent;
	}

	private void OnDisable()
	{
		Game.ShowingBoardEvent -= HandleShowEvent;
		Game.ShowingGameOverStartedEvent -= HandleHideEvent;
		Game.GainBallEvent -= HandleGainBallEvent;
		Game.ExpendBallEvent -= HandleExpendBallEvent;
		Game.ShowingOutOfBallsEvent -= HandleOutOfBallsEvent;
		Lanviria.Inventory.VirtualProductPurchasedEvent -= HandleVirtualProductPurchasedEvent;
		Lanviria.Inventory.VirtualAndStoreProductsLoadedEvent -= HandleVirtualAndStoreProductsLoadedEvent;
		HudGuiFtueCollectorBuckets.StartedExplainingCollectorBucketsEvent -= HandleHideEvent;
		HudGuiFtueCollectorBuckets.FinishedExplainingCollectorBucketsEvent -= HandleShowEvent;
		HudGuiFtueScoring.StartedExplainingScoringEvent -= HandleHideEvent;
		HudGuiFtueScoring.FinishedExplainingScoringEvent -= HandleShowEvent;
		HudGuiFtueMultiplierTimedOut.StartedExplainingMultiplierTimedOutEvent -= HandleHideEvent;
		HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent -= HandleShowEvent;
		HudGuiFtueMultiplierSuspended.StartedExplainingMultiplierSuspendedEvent -= HandleHideEvent;
		HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent -= HandleShowEvent;
		HudGuiFtuePinValues.StartedExplainingPinValuesEvent -= HandleHideEvent;
		HudGuiFtuePinValues.FinishedExplainingPinValuesEvent -= HandleShowEvent;
		HudGuiFtueThrusterMeter.StartedExplainingThrusterMeterEvent -= HandleHideEvent;
		HudGuiFtueThrusterMeter.FinishedExplainingThrusterMeterEvent -= HandleShowEvent;
		HudGuiGameOver.ShowingFailureEvent -= HandleHideEvent;
	}

	private void HandleShowEvent(EventArgs args_)
	{
		// Coming from ShowingMenu this closes the menu without raising CanceledNeedMoreBallsEvent.
		ChangeState(State.ShowingBalls);
	}

	private void HandleHideEvent(EventArgs args_)
	{
		ChangeState(State.Hidden);
	}

	/// <summary>
	/// Overload exists because this event carries Lanviria.EventArgsBool rather than EventArgs; the flag
	/// is ignored.
	/// </summary>
	private void HandleHideEvent(Lanviria.EventArgsBool args_)
	{
		ChangeState(State.Hidden);
	}

	private void HandleGainBallEvent(EventArgs args_)
	{
		// Both ball events rewrite the label from the game's current count instead of adding or
		// subtracting, so the label always matches the game after either event.
		m_BallsLabel.text = Game.instance.remainingBallsCount.ToString();
	}

	private void HandleExpendBallEvent(EventArgs args_)
	{
		m_BallsLabel.text = Game.instance.remainingBallsCount.ToString();
	}

	private void HandleOutOfBallsEvent(EventArgs args_)
	{
		ChangeState(State.ShowingMenu);
	}

	private void OnMenuCancelButtonClick(GameObject gob_)
	{
		// Only reports the cancel; the clicked object is ignored and the state is left as it is.
		SafeSendEvent(CanceledNeedMoreBallsEvent, EventArgs.Empty);
	}

	private void HandleVirtualProductPurchasedEvent(Lanviria.EventArgsUser args_)
	{
		// Purchases made while the menu is not open are ignored here.
		if (m_State == State.ShowingMenu)
		{
			SafeSendEvent(PurchasedMoreBallsEvent, EventArgs.Empty);
			ChangeState(State.ShowingBalls);
		}
	}

	private void HandleVirtualAndStoreProductsLoadedEvent(Lanviria.EventArgsUser args_)
	{
		// Refreshes price and quantity if the product data arrives after the menu opened. When the
		// menu is closed, the next entry into ShowingMenu calls PopulateMenu anyway.
		if (m_State == State.ShowingMenu)
		{
			PopulateMenu();
		}
	}

	private void OnMenuBuyButtonClick(GameObject gob_)
	{
		Lanviria.Inventory inventory = Main.instance.user.inventory;
		// The purchase is requested only when the inventory reports ready; otherwise the click
		// does nothing. Its result comes back through VirtualProductPurchasedEvent.
		if (inventory.isInventoryReady)
		{
			inventory.BuyVirtualProduct("balls_small", 1);
		}
	}

	private void PopulateMenu()
	{
		int price_ = -1;
		int reward_ = 0;
		// If the lookup fails the labels keep whatever text they already had, which is why the
		// products-loaded handler tries again.
		if (Main.instance.user.inventory.TryGetVirtualProductCoinPriceAndRewardQuantity("balls_small", out price_, out reward_))
		{
			m_MenuPriceLabel.text = price_.ToString();
			m_MenuQuantityLabel.text = reward_.ToString();
		}
	}

	private void Start()
	{
		// m_State starts at None, so this call always takes effect and hides both anchors at
		// launch.
		ChangeState(State.Hidden);
	}

	private bool ChangeState(State state_)
	{
		// Returns false and does nothing when the state is unchanged, so repeated events do not
		// replay the intro effect or raise NeedMoreBallsEvent again.
		if (m_State != state_)
		{
			m_State = state_;
			switch (m_State)
			{
			case State.Hidden:
				NGUITools.SetActive(m_BallsAnchor.gameObject, false);
				NGUITools.SetActive(m_MenuAnchor.gameObject, false);
				break;
			case State.ShowingBalls:
				NGUITools.SetActive(m_BallsAnchor.gameObject, true);
				NGUITools.SetActive(m_MenuAnchor.gameObject, false);
				break;
			case State.ShowingMenu:
				// The ball counter stays visible under the menu.
				NGUITools.SetActive(m_BallsAnchor.gameObject, true);
				NGUITools.SetActive(m_MenuAnchor.gameObject, true);
				PopulateMenu();
				Lanviria.PresentationEffect.TriggerAll(m_MenuAnchor.gameObject, "IntroMenu");
				SafeSendEvent(NeedMoreBallsEvent, EventArgs.Empty);
				break;
			}
			return true;
		}
		return false;
	}
}
}
