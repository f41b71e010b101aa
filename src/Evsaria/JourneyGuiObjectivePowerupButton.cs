using UnityEngine;
using Lanviria;

namespace Evsaria
{
	// Looks after the behaviors of the HUD objective "powerup" menu, which subscribes to events, triggers them, etc.  When an actual powerup button is clicked
	// on the objective menu, this class raises an event (see below) so that our parent knows what style of powerup has been clicked.
	public class JourneyGuiObjectivePowerupButton : MonoBehaviour
	{
		public delegate void HudGuiObjectivePowerupButtonEventHandler<T>(T args_);
		public static event HudGuiObjectivePowerupButtonEventHandler<EventArgsInt> ButtonClickedEvent = null;

		public enum State { None, ShowingNormal, ShowingTooltip }
		private State m_State = State.None;
		private HudGuiPowerups m_Owner;
		[SerializeField] private EvsariaHelpers.PowerupStyle m_Style;
		[SerializeField] private UISprite m_PowerupIcon;
		[SerializeField] private UISprite m_BadgeIcon;
		[SerializeField] private UILabel m_BadgeLabel;
		[SerializeField] private UISprite m_AddMoreIcon;
		[SerializeField] private UIWidget m_TooltipWidget;

		public EvsariaHelpers.PowerupStyle style { get { return m_Style; } }

		protected void SafeSendEvent<T>(HudGuiObjectivePowerupButtonEventHandler<T> event_, T args_) { if (null != event_) event_(args_); }

		// Hook up our event handlers
		private void OnEnable()
		{
			Inventory.ServerInventoryLoadedEvent += HandleInventoryLoadedEvent;
			Inventory.StoreProductPurchasedEvent += HandleStoreProductPurchasedEvent;
			Inventory.VirtualProductPurchasedEvent += HandleVirtualProductPurchasedEvent;
		}

		private void OnDisable()
		{
			Inventory.ServerInventoryLoadedEvent -= HandleInventoryLoadedEvent;
			Inventory.StoreProductPurchasedEvent -= HandleStoreProductPurchasedEvent;
			Inventory.VirtualProductPurchasedEvent -= HandleVirtualProductPurchasedEvent;
		}

		// called by events we subscribe to
		private void HandleInventoryLoadedEvent(EventArgsUser args_)
		{
		}
		private void HandleStoreProductPurchasedEvent(EventArgsUser args_)
		{
		}
		private void HandleVirtualProductPurchasedEvent(EventArgsUser args_)
		{
		}


		// Our onclick event handlers
		private void OnButtonClick(GameObject gob_)
		{
			// Every click is forwarded; only the first click from the normal state also opens the
			// tooltip, and nothing shown closes it again.
			if (m_State == State.ShowingNormal)
			{
				ChangeState(State.ShowingTooltip);
			}

			// The style travels as an int and is cast back to PowerupStyle by the listener.
			SafeSendEvent(ButtonClickedEvent, new EventArgsInt((int) m_Style));
		}
		
		public void SetBadgeAmount(int amount_)
		{
			// Zero or negative swaps the badge for the add-more icon; the label text is then left
			// as it was.
			if (amount_ > 0)
			{
				m_AddMoreIcon.gameObject.SetActive(false);
				m_BadgeIcon.gameObject.SetActive(true);
				m_BadgeLabel.text = amount_.ToString();
			}
			else
			{
				m_AddMoreIcon.gameObject.SetActive(true);
				m_BadgeIcon.gameObject.SetActive(false);
			}
		}

		private void Start()
		{
			ChangeState(State.ShowingNormal);
		}
		

		private bool ChangeState(State state_)
		{
			if (m_State != state_)
			{
				m_State = state_;
				
				switch (m_State)
				{
	            case State.ShowingNormal:
	            	NGUITools.SetActive(m_TooltipWidget.gameObject, false);
	            	break;
					
	            case State.ShowingTooltip:
		           	NGUITools.SetActive(m_TooltipWidget.gameObject, true);
	            	break;
				}
				return(true);
			}
			return(false);
		}

	}
}
