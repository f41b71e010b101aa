/*
 * One pooled row of the coin store. Create takes an instance from ObjectPoolController, fills in
 * its amount, price, sale badge and coin art from an InventoryStoreProductEntry, and leaves it
 * Hidden with its animated widget transparent. Start hands the row and the stored grid transform
 * to Lanviria.Helpers.Reparent. Show plays the IntroEntry effect after a delay; once the effect's
 * returned duration has passed, it halts the effect and forces unit scale. The buy button passes
 * the row's product to the inventory's BuyStoreProduct.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Lanviria;

namespace Evsaria
{
	public class UniversalGuiCoinStoreEntry : MonoBehaviour
	{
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

		public GameObject animationOriginGob  { get { return m_AnimationOriginGob; } }

		// Variables set in editor...
		[SerializeField]
		private GameObject						m_AnimationOriginGob	= null;


		[SerializeField]
		private UILabel							m_AmountLabel			= null;

		[SerializeField]
		private UILabel							m_PriceLabel			= null;

		[SerializeField]
		private UISprite						m_CoinSprite			= null;

		[SerializeField]
		private UISprite						m_SaleBadge				= null;

		[SerializeField]
		private UILabel							m_SaleInfoLabel			= null;


		// State machine
		private State							m_State					= State.None;


		// Regular members..
		private InventoryStoreProductEntry		m_InventoryProductEntry	= null;
		/// <summary>
		/// Cached in Create, because both Hidden and the scale reset use it.
		/// </summary>
		private UIWidget						m_AnimationOriginWidget	= null;
		/// <summary>
		/// Set by Show and read when entering Showing.
		/// </summary>
		private float							m_Delay					= 0.0f;
		/// <summary>
		/// Held until Start, where the reparenting happens, rather than applied in Create.
		/// </summary>
		private Transform						m_Parent				= null;


		//
		// Public methods..
		//
		
		public static UniversalGuiCoinStoreEntry Create( GameObject prefab_, Transform parent_, int gridIndex_, InventoryStoreProductEntry inventoryProductEntry_ )
		{
			UniversalGuiCoinStoreEntry _entry = null;

			var _gameObject = ObjectPoolController.Instantiate( prefab_ );
			if ( _gameObject != null )
			{
				_entry = _gameObject.GetComponent<UniversalGuiCoinStoreEntry>();
				// This names the GameObject by grid index; for example, index 2 gives
				// "UniversalGuiCoinStoreEntry2".
				_entry.name = "UniversalGuiCoinStoreEntry" + gridIndex_;
				_entry.m_Parent = parent_;
				_entry.m_AnimationOriginWidget = _entry.m_AnimationOriginGob.GetComponent<UIWidget>();
				_entry.m_InventoryProductEntry = inventoryProductEntry_;
				_entry.m_AmountLabel.text = _entry.m_InventoryProductEntry.quantity.ToString();
				_entry.m_PriceLabel.text = _entry.m_InventoryProductEntry.priceFomatted;

				if ( _entry.m_InventoryProductEntry.isOnSale )
				{
					_entry.m_SaleBadge.gameObject.SetActive( true );
					_entry.m_SaleInfoLabel.gameObject.SetActive( true );
					// For example, a salePercentage of 25 shows "25% Savings!".
					_entry.m_SaleInfoLabel.text = string.Format( "{0:##}% Savings!", _entry.m_InventoryProductEntry.salePercentage );
				}
				else
				{
					_entry.m_SaleBadge.gameObject.SetActive( false );
					_entry.m_SaleInfoLabel.gameObject.SetActive( false );
				}

				// The sprite number is the grid index plus one, capped at 6: index 0 uses
				// HudCoinPack001, and index 7 and beyond use HudCoinPack006.
				int _coinSheetIndex = gridIndex_ + 1;
				if ( _coinSheetIndex > 6 )
				{
					_coinSheetIndex = 6;
				}
				_entry.m_CoinSprite.spriteName = string.Format( "HudCoinPack{0:000}", _coinSheetIndex );

				_entry.ChangeState( State.Hidden );
			}

			return _entry;
		}
		
		private void Start()
		{
			Lanviria.Helpers.Reparent( this.transform, m_Parent );
		}

		private void OnEnable()
		{
		}

		private void OnDisable()
		{
		}
		

		public void OnBuyButtonClick( GameObject gob_ )
		{
			Main.instance.user.inventory.BuyStoreProduct( m_InventoryProductEntry );
		}
		

		public void Show( float delay_ )
		{
			m_Delay = delay_;
			ChangeState( State.Showing );
		}

		public void Hide()
		{
			ChangeState( State.Hidden );
		}

		IEnumerator DelayForceUniformScale( float delay_ )
		{
			// WaitForSeconds uses scaled time, unlike the store's real-time intro wait.
			yield return new WaitForSeconds( delay_ );
			PresentationEffect.HaltAll( this.gameObject, "IntroEntry" );
			// Forcing unit scale leaves the row at full size even if the effect is halted
			// mid-animation.
			m_AnimationOriginWidget.transform.localScale = Vector3.one;
		}


		private bool ChangeState( State state_ )
		{
			bool _changed = false;
			
			// A request for the current state does nothing and returns false.
			if ( m_State != state_ )
			{
				_changed = true;
				
				m_State = state_;
				
				switch ( m_State )
				{
				case State.Hidden:
					// A hidden row stays active and keeps its place in the grid; only its alpha is
					// zeroed.
					NGUITools.SetActive( m_AnimationOriginGob.gameObject, true );
					m_AnimationOriginWidget.alpha = 0.0f;
					break;
					
				case State.Showing:
					NGUITools.SetActive( m_AnimationOriginGob.gameObject, true );
					// TriggerAll receives the show delay, and its return value sets how long the
					// coroutine waits.
					float _delay = PresentationEffect.TriggerAll( this.gameObject, "IntroEntry", m_Delay );
					StartCoroutine( DelayForceUniformScale( _delay ) );
					break;
					
				default:
					break;
				}
			}
			
			return _changed;
		}
	}
}
