/*
 * Shows the coin count in the HUD, with an add-more button. It appears on Start and whenever the
 * ball or powerup HUDs ask for more. It hides when loading finishes or when those requests are
 * canceled or fulfilled. Inventory loads and purchases refresh the label, and a store purchase
 * also plays the Bloop effect. The button raises WantMoreCoins, which UniversalGuiCoinStore
 * subscribes to so that it opens.
 */
using System;
using UnityEngine;

using Lanviria;

namespace Evsaria
{
	public class UniversalGuiCoins : MonoBehaviour
	{
		public delegate void UniversalGuiCoinsEventHandler<T>( T args_ );


		/// <summary>
		/// Static, so subscribers do not need a reference to this HUD.
		/// </summary>
		public static event UniversalGuiCoinsEventHandler<EventArgs>	WantMoreCoins;

		//
		// Public types..
		//
		
		public enum State
		{
			None					= 0,
			Hidden					= 1,
			Showing					= 2,
		}


		//
		// Members..
		//
		
		// Variables set in editor...
		[SerializeField]
		private UIAnchor						m_DisplayAnchor	= null;

		[SerializeField]
		private UIButton						m_DisplayButton	= null;

		[SerializeField]
		private	UILabel							m_DisplayQuantityLabel = null;

		// State machine
		private State							m_State			= State.None;


		//
		// Protected methods..
		//

		protected void SafeSendEvent<T>( UniversalGuiCoinsEventHandler<T> event_, T args_ ) { if ( event_ != null ) event_( args_ ); } 


		//
		// Unity methods..
		//
		
		private void OnEnable()
		{
			Inventory.ServerInventoryLoadedEvent			+= HandleInventoryLoadedEvent;
			Inventory.StoreProductPurchasedEvent			+= HandleStoreProductPurchasedEvent;
			Inventory.VirtualProductPurchasedEvent			+= HandleVirtualProductPurchasedEvent;

			// Loading finishing hides the counter even though Start showed it.
			Game.LoadingFinishedEvent						+= HandleHideEvent;

			HudGuiPowerups.NeedMorePowerupsEvent				+= HandleShowEvent;
			HudGuiPowerups.CanceledNeedMorePowerupsEvent		+= HandleHideEvent;
			HudGuiPowerups.PurchasedMorePowerupsEvent			+= HandleHideEvent;

			HudGuiBalls.NeedMoreBallsEvent				+= HandleShowEvent;
			HudGuiBalls.CanceledNeedMoreBallsEvent		+= HandleHideEvent;
			HudGuiBalls.PurchasedMoreBallsEvent			+= HandleHideEvent;
		}
		
		
		private void OnDisable()
		{
			Inventory.ServerInventoryLoadedEvent			-= HandleInventoryLoadedEvent;
			Inventory.StoreProductPurchasedEvent			-= HandleStoreProductPurchasedEvent;
			Inventory.VirtualProductPurchasedEvent			-= HandleVirtualProductPurchasedEvent;
			
			Game.LoadingFinishedEvent						-= HandleHideEvent;

			HudGuiPowerups.NeedMorePowerupsEvent				-= HandleShowEvent;
			HudGuiPowerups.CanceledNeedMorePowerupsEvent		-= HandleHideEvent;
			HudGuiPowerups.PurchasedMorePowerupsEvent			-= HandleHideEvent;

			HudGuiBalls.NeedMoreBallsEvent				-= HandleShowEvent;
			HudGuiBalls.CanceledNeedMoreBallsEvent		-= HandleHideEvent;
			HudGuiBalls.PurchasedMoreBallsEvent			-= HandleHideEvent;
		}
		
		private void HandleHideEvent( EventArgs args_ )
		{
			ChangeState( State.Hidden );
		}

		private void HandleShowEvent( EventArgs args_ )
		{
			ChangeState( State.Showing );
		}

		private void HandleInventoryLoadedEvent( EventArgsUser args_ )
		{
			UpdateQuantityLabel();
		}

		private void HandleStoreProductPurchasedEvent( EventArgsUser args_ )
		{
			// The effect is triggered before the label takes the new total.
			PresentationEffect.TriggerAll( m_DisplayQuantityLabel.gameObject, "Bloop" );
			UpdateQuantityLabel();
		}
		
		private void HandleVirtualProductPurchasedEvent( EventArgsUser args_ )
		{
			UpdateQuantityLabel();
		}


		public void OnAddMoreButtonClick( GameObject gob_ )
		{
			SafeSendEvent<EventArgs>( WantMoreCoins, EventArgs.Empty );
		}

		private void Start()
		{
			ChangeState( State.Showing );
		}


		private void UpdateQuantityLabel()
		{
			int _quantity = 0;
			// When the quantity is known, the button is enabled and the label is formatted; 12345
			// shows as "12,345" and 0 as "0". When it is unknown, the button is disabled and the
			// label reads "Loading...".
			if ( Main.instance.user.inventory.TryGetInventoryItemQuantity( "coin", out _quantity ) )
			{
				m_DisplayButton.isEnabled = true;
				m_DisplayQuantityLabel.text = string.Format( "{0:#,###0}", _quantity );
			}
			else
			{
				m_DisplayButton.isEnabled = false;
				m_DisplayQuantityLabel.text = "Loading...";
			}
		}



		private bool ChangeState( State state_ )
		{
			bool _changed = false;
			
			// Repeated show or hide requests do nothing. Because m_State starts at None, Start's
			// Showing always applies.
			if ( m_State != state_ )
			{
				_changed = true;
				
				m_State = state_;
				
				switch ( m_State )
				{
				case State.Hidden:
					NGUITools.SetActive( m_DisplayAnchor.gameObject, false );
					break;
					
				case State.Showing:
					NGUITools.SetActive( m_DisplayAnchor.gameObject, true );
					// The label is refreshed on every show, not only on inventory events.
					UpdateQuantityLabel();
					break;
					
				default:
					break;
				}
			}
			
			return _changed;
		}
	}
}
