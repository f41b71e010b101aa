/*
 * A coin store menu driven by a state machine. Show requests move it to MenuIntro, which opens the
 * menu, plays the Intro effects and, after their returned duration in real time, moves to
 * PreppingEntries. That state builds one pooled entry per store product, or fetches the products
 * from the server and builds the entries when the loaded event arrives. Update then steps through
 * DeferShowingEntries to ShowingEntries on successive frames. ShowingEntries hides the spinner and
 * staggers the entries in. Cancel or a store purchase returns the menu to Hidden, which stops the
 * intro wait and returns the entries to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Lanviria;

namespace Evsaria
{
	public class UniversalGuiCoinStore : MonoBehaviour
	{
		public delegate void UniversalGuiCoinStoreEventHandler<T>( T args_ );


		/// <summary>
		/// OpenEvent fires on entering MenuIntro. CloseEvent fires only from the cancel button, not
		/// after a purchase.
		/// </summary>
		public static event UniversalGuiCoinStoreEventHandler<EventArgs>	OpenEvent;
		public static event UniversalGuiCoinStoreEventHandler<EventArgs>	CloseEvent;

		//
		// Public types..
		//
		
		public enum State
		{
			/// <summary>
			/// None is the field's default, so the first ChangeState(Hidden) in Start always takes
			/// effect.
			/// </summary>
			None					= 0,
			Hidden					= 1,
			MenuIntro				= 2,
			PreppingEntries			= 3,
			DeferShowingEntries		= 4,
			ShowingEntries			= 5,
		}


		//
		// Members..
		//
		
		// Variables set in editor...
		[SerializeField]
		private UIAnchor						m_MenuAnchor			= null;

		[SerializeField]
		private UIScrollView					m_ScrollView			= null;

		[SerializeField]
		private UIGrid							m_Grid					= null;


		// Sprites...
		[SerializeField]
		private UISprite						m_LoadingSpinnerSprite	= null;


		// Prefabs...
		[SerializeField]
		private GameObject						m_EntryPrefab			= null;


		// List of store product entries
		private List<UniversalGuiCoinStoreEntry> m_Entries				= new List<UniversalGuiCoinStoreEntry>( 6 );


		// State machine
		private State							m_State;


		//
		// Protected methods..
		//

		protected void SafeSendEvent<T>( UniversalGuiCoinStoreEventHandler<T> event_, T args_ ) { if ( event_ != null ) event_( args_ ); }


		//
		// Unity methods..
		//

		private void OnEnable()
		{
			UniversalGuiCoins.WantMoreCoins				+= HandleShowEvent;
			Inventory.NeedMoreCoinsEvent				+= HandleShowEvent;

			Inventory.VirtualAndStoreProductsLoadedEvent	+= HandleVirtualAndStoreProductsLoadedEvent;

			Inventory.StoreProductPurchasedEvent		+= HandleHideEvent;
		}


		private void OnDisable()
		{
			UniversalGuiCoins.WantMoreCoins				-= HandleShowEvent;
			Inventory.NeedMoreCoinsEvent				-= HandleShowEvent;

			Inventory.VirtualAndStoreProductsLoadedEvent	-= HandleVirtualAndStoreProductsLoadedEvent;

			Inventory.StoreProductPurchasedEvent		-= HandleHideEvent;
		}


		private void HandleShowEvent( EventArgs args_ )
		{
			ChangeState( State.MenuIntro );
		}


		private void HandleVirtualAndStoreProductsLoadedEvent( EventArgsUser args_ )
		{
			// In every other state, including Hidden, loaded products are ignored.
			if ( m_State == State.PreppingEntries || m_State == State.ShowingEntries )
			{
				PopulateEntries();
			}
		}

		private void HandleHideEvent( EventArgsUser args_ )
		{
			ChangeState( State.Hidden );
		}


		public void OnCancelButtonClick( GameObject gob_ )
		{
			SafeSendEvent<EventArgs>( CloseEvent, EventArgs.Empty );
			ChangeState( State.Hidden );
		}


		//
		// Private methods..
		//
		
		private void Awake()
		{
			// Warms the pool that PopulateEntries draws from.
			ObjectPoolController.Preload( m_EntryPrefab );
		}


		private void PopulateEntries()
		{
			ClearEntries();
			UniversalGuiCoinStoreEntry _entry = null;

			for ( int i = 0; i < Main.instance.user.inventory.storeProductEntries.Count; i++ )
			{
				// The index i sets the entry's name and coin sprite.
				_entry = UniversalGuiCoinStoreEntry.Create( m_EntryPrefab, m_Grid.transform, i, Main.instance.user.inventory.storeProductEntries[ i ] );
				m_Entries.Add( _entry );
			}
		}


		private void ClearEntries()
		{
			for ( int i = m_Entries.Count - 1; i >= 0; i-- )
			{
				// Entries go back to the pool rather than being destroyed outright.
				ObjectPoolController.Destroy( m_Entries[ i ].gameObject );
			}
			m_Entries.Clear();
		}


		private void ShowEntries()
		{
			for ( int i = 0; i < m_Entries.Count; i++ )
			{
				// Each entry is delayed by its position: 0 s, 0.03 s, 0.06 s, and so on.
				m_Entries[ i ].Show( i * 0.03f );
			}				
			m_Grid.sorted = true;
			m_Grid.Reposition();
			m_ScrollView.ResetPosition();
		}


		private void Start()
		{
			// The object is activated before Hidden deactivates only the menu anchor, so this
			// component keeps running.
			NGUITools.SetActive( gameObject, true );
			ChangeState( State.Hidden );
		}

		private void Update()
		{
			// The store waits until at least one entry exists. With no products it stays in
			// PreppingEntries with the spinner showing.
			if ( m_State == State.PreppingEntries && m_Entries.Count > 0 )
			{
				ChangeState( State.DeferShowingEntries );
			}
			else if (m_State == State.DeferShowingEntries )
			{
				ChangeState( State.ShowingEntries );
			}
		}


		private bool ChangeState( State state_ )
		{
			bool _changed = false;

			// A request for the current state is a no-op and returns false; for example, a second
			// show event during MenuIntro does not restart the intro.
			if ( m_State != state_ )
			{
				_changed = true;

				m_State = state_;

				switch ( m_State )
				{
				case State.Hidden:
					NGUITools.SetActive( m_MenuAnchor.gameObject, false );

					// This cancels a pending MenuIntroFinished, so a menu closed during its intro
					// does not go on to PreppingEntries.
					StopAllCoroutines();
					ClearEntries();
					break;

				case State.MenuIntro:
					NGUITools.SetActive( m_MenuAnchor.gameObject, true );
					m_LoadingSpinnerSprite.gameObject.SetActive( true );
					float _delay = PresentationEffect.TriggerAll( m_MenuAnchor.gameObject, "Intro" );
					StartCoroutine( MenuIntroFinished( _delay ) );
					SafeSendEvent<EventArgs>( OpenEvent, EventArgs.Empty );
					break;

				case State.PreppingEntries:
					NGUITools.SetActive( m_MenuAnchor.gameObject, true );
					if ( Main.instance.user.inventory.areVirtualAndStoreProductsReady )
					{
						PopulateEntries();
					}
					else
					{
						// The entries are built later by HandleVirtualAndStoreProductsLoadedEvent,
						// because the state is then PreppingEntries.
						Main.instance.user.inventory.FetchVirtualAndStoreProductsFromServer();
					}
					break;

				case State.DeferShowingEntries:
					break;

				case State.ShowingEntries:
					NGUITools.SetActive( m_MenuAnchor.gameObject, true );
					NGUITools.SetActive( m_Grid.gameObject, true );
					m_LoadingSpinnerSprite.gameObject.SetActive( false );
					ShowEntries();
					break;

				default:
					break;
				}
			}
			
			return _changed;
		}


		IEnumerator MenuIntroFinished( float delay_ )
		{
			// Real time is used, so the wait runs even when Time.timeScale is 0.
			float _start = Time.realtimeSinceStartup;
			while ( Time.realtimeSinceStartup < _start + delay_ )
			{
				yield return null;
			}

			ChangeState( State.PreppingEntries );
		}
	}
}
