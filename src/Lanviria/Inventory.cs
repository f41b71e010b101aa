/*
 * Keeps one user's item counts and the catalogue of coin-priced and app-store products, and routes
 * purchases through Parse cloud calls and the IAP plugin. Item counts arrive as a JSON string
 * under "inventory" in UserBaasShim's loaded data. Local adds and removes change that dictionary
 * at once and also collect in a deltas dictionary, which is sent either on the shim's sync request
 * or inside a virtual purchase. m_IsInventoryReady gates reads and writes: it is cleared while
 * data or deltas are in flight and set again on reload or purchase reply.
 */
using Prime31;
using System;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;

namespace Lanviria
{
	public class Inventory : MonoBehaviour
	{
		/// <summary>
		/// Prefix for every log line written by this class.
		/// </summary>
		static readonly private string TAG = typeof(Inventory).Name;
		
		#region Events
		/// <summary>
		/// Single-argument delegate shared by all the static events below.
		/// </summary>
		public delegate void InventoryEventHandler<T>( T args_ );
		
		/// <summary>
		/// The events are static, so subscribers hear every Inventory instance and must check the
		/// user carried in the args.
		/// </summary>
		static public event InventoryEventHandler<EventArgsUser> LocalInventoryItemAddedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> LocalInventoryItemRemovedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> ServerInventoryItemAddedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> ServerInventoryItemRemovedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> ServerInventoryLoadedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> ServerInventorySavedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> VirtualProductPurchasedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> VirtualAndStoreProductsLoadedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> StoreProductPurchasedEvent = null;
		static public event InventoryEventHandler<EventArgsUser> NeedMoreCoinsEvent = null;
		#endregion
		
		#region Properties
		/// <summary>
		/// False until server inventory has loaded, and again while a fetch, a sync or a virtual
		/// purchase that carried deltas is pending; item queries and edits are refused while false.
		/// </summary>
		public bool isInventoryReady
		{
			get { return m_IsInventoryReady; }
		}
		
		public bool areVirtualAndStoreProductsReady
		{
			get { return m_AreVirtualAndStoreProductsReady; }
		}

		/// <summary>
		/// Returns the live list, which is null before the first fetch. A refetch clears this list
		/// and then replaces it, so a caller keeping the old reference sees it emptied.
		/// </summary>
		public List<InventoryStoreProductEntry> storeProductEntries
		{
			get { return m_StoreProductEntries;	}
		}
		#endregion
		                               
		#region Internal Variables
		/// <summary>
		/// Set by Create after AddComponent; the event handlers compare incoming users against it.
		/// </summary>
		protected User m_OwnerUser = null;
		protected bool m_IsInventoryReady = false;
		protected bool m_AreVirtualAndStoreProductsReady = false;
		/// <summary>
		/// Stops a second product fetch from starting while one is still waiting on Parse or the
		/// store.
		/// </summary>
		protected bool m_IsBusyFetchingVirtualAndStoreProducts = false;
		protected List<InventoryStoreProductEntry> m_StoreProductEntries = null;
		protected List<InventoryVirtualProductEntry> m_VirtualProductEntries = null;
		/// <summary>
		/// Item id to count as decoded from the server JSON; null until the first successful load.
		/// </summary>
		protected Dictionary<string, object> m_InventoryDict = null;
		/// <summary>
		/// Signed per-item changes not yet sent to the server; created up front so Count checks
		/// never meet null.
		/// </summary>
		protected Dictionary<string, object> m_InventoryUnsavedDeltasDict = new Dictionary<string, object>();
		
		protected enum SaveReason {None, AddItem, RemoveItem};
		
		/// <summary>
		/// Holds the most recent error popup created for a purchase failure.
		/// </summary>
		protected GenericGuiErrorMessage m_GenericGuiErrorMessage = null;
		#endregion

		#region General Methods
		/// <summary>
		/// Events with no subscribers are null, and invoking a null delegate throws
		/// NullReferenceException, so every raise goes through this check.
		/// </summary>
		protected void SafeSendEvent<T>( InventoryEventHandler<T> event_, T args_ )
		{
			if( event_ != null )
			{
				event_( args_ );
			}
		}
		
		/// <summary>
		/// Adds an InventoryIos component to the owner's GameObject, so the object returned is of
		/// that subtype. Unity runs OnEnable inside AddComponent, so event subscription happens
		/// before m_OwnerUser is set.
		/// </summary>
		static public Inventory Create( User ownerUser_ )
		{
			Inventory inventory = ownerUser_.gameObject.AddComponent<InventoryIos>();
			inventory.m_OwnerUser = ownerUser_;
			return inventory;
		}
		#endregion
		
		#region Event Regulation
		/// <summary>
		/// Subscribes to static events; since those hold a delegate to this instance, OnDisable
		/// must remove exactly the same four handlers.
		/// </summary>
		protected virtual void OnEnable()
		{
			UserBaasShim.FetchingAllDataFromServerEvent += HandleBaasInvalidateDataEvent;
			UserBaasShim.DataLoadedEvent += HandleBaasDataLoadedEvent;
			UserBaasShim.RequestDataToSyncEvent += HandleRequestDataToSyncEvent;
			User.LoggedInEvent += HandleUserLoggedInEvent;
		}
		
		
		protected virtual void OnDisable()
		{
			UserBaasShim.FetchingAllDataFromServerEvent -= HandleBaasInvalidateDataEvent;
			UserBaasShim.DataLoadedEvent -= HandleBaasDataLoadedEvent;
			UserBaasShim.RequestDataToSyncEvent -= HandleRequestDataToSyncEvent;
			User.LoggedInEvent -= HandleUserLoggedInEvent;
		}
		#endregion
		
		#region Events Callbacks

		/// <summary>
		/// A full server fetch is starting for the owner, so reads and edits are blocked until
		/// HandleBaasDataLoadedEvent sets the flag again.
		/// </summary>
		protected void HandleBaasInvalidateDataEvent( EventArgsUser args_ )
		{
			if( args_.user == m_OwnerUser )
			{
				m_IsInventoryReady = false;
			}
		}
		
		/// <summary>
		/// Replaces the whole local inventory with the server's copy. A missing "inventory" key
		/// does nothing and leaves the ready flag untouched. A non-string value becomes null
		/// through the cast, and MiniJSON returns null for that or for JSON that is not an object,
		/// so both reach the warning branch without changing state.
		/// </summary>
		private void HandleBaasDataLoadedEvent( EventArgsUserDict args_ )
		{
			if( args_.user == m_OwnerUser )
			{
				object objInventory = null;
				
				if( args_.dict != null
					&& args_.dict.TryGetValue( "inventory", out objInventory ) )
				{
					var inventoryDict = MiniJSON.Json.Deserialize( objInventory as string ) as Dictionary<string, object>;
					
					if( inventoryDict != null )
					{
						Helpers.Log( TAG + ": HandleBaasDataLoadedEvent - is about replace Inventory with server's version" );
						
						FromDictionary( inventoryDict );
						m_IsInventoryReady = true;
						
						SafeSendEvent( ServerInventoryLoadedEvent, new EventArgsUser( m_OwnerUser ) );
					}
					else
					{
						Helpers.LogWarning( TAG + ": HandleBaasDataLoadedEvent - received bad data!" );
					}
				}
			}
		}

		/// <summary>
		/// Runs only when there are unsent deltas. It hands them to the shim under
		/// "inventory_deltas", empties the local collection and blocks the inventory until the
		/// server data comes back.
		/// </summary>
		private void HandleRequestDataToSyncEvent( EventArgsUser args_ )
		{
			if( args_.user == m_OwnerUser && m_InventoryUnsavedDeltasDict.Count > 0 )
			{
				m_IsInventoryReady = false;
				
				m_OwnerUser.userBaasShim.AddOrReplaceDataToSend( "inventory_deltas", m_InventoryUnsavedDeltasDict );
				m_InventoryUnsavedDeltasDict.Clear();
			}
		}
		
		/// <summary>
		/// Empty hook; subclasses may override it to react to the login event.
		/// </summary>
		protected virtual void HandleUserLoggedInEvent( EventArgsUser args_ )
		{			
		}
		#endregion
	
		#region Core Serialize Methods
		/// <summary>
		/// Keeps the given dictionary by reference instead of copying entries.
		/// </summary>
		protected void FromDictionary( Dictionary<string, object> dict_ )
		{
			m_InventoryDict = dict_;
		}
		
		protected Dictionary<string, object> ToDictionary()
		{
			return m_InventoryDict;
		}
		#endregion
		
		#region Core Interface
		/// <summary>
		/// Returns true with the count when ready, and true with 0 for an unknown item. It returns
		/// false with -1 when not ready or when no dictionary is loaded. For example, with {"gem":
		/// 5}, "gem" gives 5 and "ruby" gives 0.
		/// </summary>
		public bool TryGetInventoryItemQuantity( string itemId_, out int quantity_ )
		{
			if( m_IsInventoryReady  )
			{
				if( m_InventoryDict == null )
				{
					Helpers.LogError( TAG + ": TryGetInventoryItemQuantity - no Inventory Dict" );
					quantity_ = -1;
					return false;
				}
				
				object objQuantity = null;
				if( m_InventoryDict.TryGetValue( itemId_, out objQuantity ) )
				{
					// Convert.ToInt32 accepts the long or double values that MiniJSON produces for
					// numbers.
					quantity_ = Convert.ToInt32( objQuantity );
				}
				else
				{
					quantity_ = 0;
				}
				return true;
			}
			
			quantity_ = -1;
			return false;
		}
		
		/// <summary>
		/// Looks up the first virtual entry whose productId matches exactly (ordinal
		/// string.Equals). Returns -1 and false if the catalogue is not loaded or the id is absent.
		/// </summary>
		public bool TryGetVirtualProductCoinPrice( string productId_, out int price_ )
		{
			if( m_AreVirtualAndStoreProductsReady 
				&& m_VirtualProductEntries != null )
			{
				InventoryVirtualProductEntry virtualProductEntry =
				m_VirtualProductEntries.Find( delegate( InventoryVirtualProductEntry x ) { return string.Equals( x.productId, productId_ ); } );
				
				if( virtualProductEntry != null )
				{
					price_ = virtualProductEntry.price;
					return true;
				}
			}
			
			price_ = -1;
			return false;
		}
		
		/// <summary>
		/// Same lookup as TryGetVirtualProductCoinPrice, also giving the reward quantity; both
		/// outputs are -1 on failure.
		/// </summary>
		public bool TryGetVirtualProductCoinPriceAndRewardQuantity( string productId_, out int price_, out int quantity_ )
		{
			if( m_AreVirtualAndStoreProductsReady && m_VirtualProductEntries != null )
			{
				InventoryVirtualProductEntry virtualProductEntry =
					m_VirtualProductEntries.Find( delegate(InventoryVirtualProductEntry x) {return string.Equals( x.productId, productId_ );});
				
				if( virtualProductEntry != null )
				{
					price_ = virtualProductEntry.price;
					quantity_ = virtualProductEntry.rewardQuantity;
					return true;
				}
			}
			
			price_ = -1;
			quantity_ = -1;
			return false;
		}
		
		/// <summary>
		/// Provides every expected_* field that ParseBuyVirtualProduct sends, so the server can
		/// reject the purchase if price or reward has changed.
		/// </summary>
		public bool TryGetVirtualProductCoinPriceAndRewardQuantityAndRewardId( string productId_, out int price_, out int quantity_, out string rewardId )
		{
			if( m_AreVirtualAndStoreProductsReady && m_VirtualProductEntries != null )
			{
				InventoryVirtualProductEntry virtualProductEntry =
					m_VirtualProductEntries.Find( delegate(InventoryVirtualProductEntry x) {return string.Equals( x.productId, productId_ );});
				
				if( virtualProductEntry != null )
				{
					price_ = virtualProductEntry.price;
					rewardId = virtualProductEntry.rewardId;
					quantity_ = virtualProductEntry.rewardQuantity;
					
					return true;
				}
			}
			
			price_ = -1;
			rewardId = null;
			quantity_ = -1;
			return false;
		}
		
		/// <summary>
		/// The return value says whether the catalogue was checked; isAvailable_ says whether the
		/// product was found. An empty id or an unloaded catalogue returns false and leaves
		/// isAvailable_ false.
		/// </summary>
		public bool TryGetIsVirtualProductAvailableForPurchase( string productId_, out bool isAvailable_ )
		{
			isAvailable_ = false;

			if( !string.IsNullOrEmpty( productId_ )
				&& m_AreVirtualAndStoreProductsReady )
			{
				InventoryVirtualProductEntry virtualProductEntry =
					m_VirtualProductEntries.Find( delegate(InventoryVirtualProductEntry x) {return string.Equals( x.productId, productId_ );});

				if( virtualProductEntry != null )
				{
					isAvailable_ = true;
				}

				return true;
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Does nothing while not ready. Otherwise the same signed amount goes into the unsent
		/// deltas and into the visible inventory, so a following TryGetInventoryItemQuantity
		/// already reflects it before any server round trip.
		/// </summary>
		public void AddInventoryItem( string itemId_, int quantity_ )
		{
			if( m_IsInventoryReady  )
			{
				Helpers.Log( TAG + ": Attempting to AddInventoryItem with item '" + itemId_ + "', quantity " + quantity_ );
				Helpers.AdjustNumberInDict( quantity_, itemId_, ref m_InventoryUnsavedDeltasDict );
				Helpers.AdjustNumberInDict( quantity_, itemId_, ref m_InventoryDict, false ); //Make it feel as if we've actually already saved
				
				SafeSendEvent( LocalInventoryItemAddedEvent, new EventArgsUser( m_OwnerUser ) );
			}
		}
		
		/// <summary>
		/// Mirror of AddInventoryItem that passes -quantity_ to both dictionaries.
		/// </summary>
		public void RemoveInventoryItem( string itemId_, int quantity_ )
		{
			if( m_IsInventoryReady )
			{
				Helpers.Log( TAG + ": Attempting to RemoveInventoryItem with item '" + itemId_ + "', quantity " + quantity_ );
				Helpers.AdjustNumberInDict( -quantity_, itemId_, ref m_InventoryUnsavedDeltasDict );
				Helpers.AdjustNumberInDict( -quantity_, itemId_, ref m_InventoryDict, false ); //Make it feel as if we've actually already saved
				
				SafeSendEvent( LocalInventoryItemRemovedEvent, new EventArgsUser( m_OwnerUser ) );
			}
		}
		
		public void BuyVirtualProduct( string productId_, int quantity_ )
		{
			ParseBuyVirtualProduct( productId_, quantity_ );
		}
		#endregion
	
		#region Parse Interface
		/// <summary>
		/// Silently does nothing if the product is not in the loaded catalogue. Pending deltas are
		/// serialized into the request and cleared locally, so the server applies them together
		/// with the purchase.
		/// </summary>
		protected void ParseBuyVirtualProduct( string productId_, int quantity_ )
		{
			int price;
			int rewardQuantity;
			string rewardId;
			
			if( TryGetVirtualProductCoinPriceAndRewardQuantityAndRewardId( productId_, out price, out rewardQuantity, out rewardId ) )
			{
				Dictionary<string, object> paramsDict = new Dictionary<string, object>();
				paramsDict[ "product_id" ] = productId_;
				paramsDict[ "quantity" ] = quantity_;
				paramsDict[ "expected_price" ] = price;
				paramsDict[ "expected_reward_id" ] = rewardId;
				paramsDict[ "expected_reward_quantity" ] = rewardQuantity;
				
				if( m_InventoryUnsavedDeltasDict.Count > 0 )
				{
					// Blocks inventory use until the purchase reply comes back, since the local
					// deltas have now left this object.
					m_IsInventoryReady = false;
					
					paramsDict[ "inventory_deltas" ] = MiniJSON.Json.Serialize( m_InventoryUnsavedDeltasDict );
					m_InventoryUnsavedDeltasDict.Clear();
				}

				ParseDoBuyVirtualProduct( paramsDict );
			}
		}

		public void BuyStoreProduct( InventoryStoreProductEntry inventoryStoreProductEntry_ )
		{
			ParseBuyStoreProduct( inventoryStoreProductEntry_ );
		}

		/// <summary>
		/// Clears the ready flag even when the fetch below returns early because one is already
		/// running.
		/// </summary>
		public void FetchVirtualAndStoreProductsFromServer()
		{
			m_AreVirtualAndStoreProductsReady = false;
			ParseDoFetchVirtualAndStoreProductsFromServer();
		}
		
		/// <summary>
		/// Queries the "iap_products" Parse class, splits coin-priced rows into virtual entries,
		/// then asks the store about the rest by apple_id. Continuations hand their work to
		/// Loom.QueueOnMainThread before touching fields or raising events.
		/// </summary>
		protected void ParseDoFetchVirtualAndStoreProductsFromServer()
		{
			if( m_IsBusyFetchingVirtualAndStoreProducts )
			{
				return;
			}
			m_IsBusyFetchingVirtualAndStoreProducts = true;
			
			Helpers.Log( TAG + ": Attempting ParseDoFetchVirtualAndStoreProductsFromServer...");
			
			if( m_StoreProductEntries != null )
			{
				m_StoreProductEntries.Clear();
			}
			
			if( m_VirtualProductEntries != null )
			{
				m_VirtualProductEntries.Clear();
			}
			
			// Used only to log how long the query took.
			DateTime startDateTime = DateTime.UtcNow;
			try
			{
				var query = ParseObject.GetQuery("iap_products");
				query.FindAsync().ContinueWith(t =>
				                               {
					TimeSpan ts = DateTime.UtcNow - startDateTime;
					double totalSeconds = ts.TotalSeconds;

					if (t.IsFaulted || t.IsCanceled)
					{
						ParseException error = null;
                        // Only the first inner exception is used; another kind leaves it null.
                        if( t.Exception != null )
                        {
                            foreach( var e in t.Exception.InnerExceptions )
                            {
                                error = e as ParseException;
                                break;
                            }
                        }
                        Loom.QueueOnMainThread(() =>{
							Helpers.LogWarning( TAG + ": ParseDoFetchVirtualAndStoreProductsFromServer - took " + totalSeconds + "s.  Failed with error.Message: '" + ((error != null) ? error.Message : null) + "', and error.Code: " + ((error != null) ? error.Code.ToString() : null));
                            
                            m_IsBusyFetchingVirtualAndStoreProducts = false;
                            
                            // Registers the retry method with NetErrorSystem; the busy flag was
                            // cleared just before so the retry is not skipped.
                            NetErrorSystem.instance.AddError(ParseRetryFetchVirtualAndStoreProductsFromServer, null);
						});
					}
					else
					{
						var results = t.Result;
						Helpers.Log( TAG + ": ParseDoFetchVirtualAndStoreProductsFromServer - took " + totalSeconds + "s.  Found parse data: " + results );
						Loom.QueueOnMainThread(() =>
						{
							m_VirtualProductEntries = new List<InventoryVirtualProductEntry>();
							List<string> appleIdList = new List<string>();
							// A row whose currency is "coin" becomes a virtual entry. Any other
							// row is kept for the store query only if it has an apple_id.
							foreach( ParseObject po in results )
							{
								string currency = null;
								po.TryGetValue<string>( "currency", out currency );
								if( currency == "coin" )
								{
									InventoryVirtualProductEntry virtualProductEntry = InventoryVirtualProductEntry.Create( po );
									m_VirtualProductEntries.Add( virtualProductEntry );
								}
								else
								{
									string appleId = null;
									if( po.TryGetValue<string>( "apple_id", out appleId ) )
									{
										appleIdList.Add( appleId );
									}
								}
							}
							string[] appleProductList = appleIdList.ToArray();
							// The second product list passed to the store is always empty.
							string[] productQueryList = new string[ 0 ];
							IAP.requestProductData( appleProductList, productQueryList, (qualifiedStoreProductList) =>
							{
								Helpers.Log( TAG + ": Product list received from store" );
								Prime31.Utils.logObject( qualifiedStoreProductList );
								m_StoreProductEntries = new List<InventoryStoreProductEntry>( qualifiedStoreProductList.Count );
								// For each product the store returned, the first Parse row with
								// the same apple_id is paired with it. Store products without a
								// matching row are dropped, and rows the store did not return get
								// no entry.
								for( int i = 0; i < qualifiedStoreProductList.Count; i++ )
								{
									foreach( ParseObject po in results )
									{
										string appleId = null;
										po.TryGetValue<string>( "apple_id", out appleId );
										if( qualifiedStoreProductList[ i ].productId == appleId )
										{
											Helpers.Log( TAG + ": Creating InventoryStoreProductEntry for " + appleId );
											m_StoreProductEntries.Add( InventoryStoreProductEntry.Create( qualifiedStoreProductList[ i ], po ) );
											break;
										}
									}
								}
								// The list is sorted by ComparePrice before the ready flag is set,
								// so listeners of the loaded event receive the sorted order.
								m_StoreProductEntries.Sort( InventoryStoreProductEntry.ComparePrice );
								m_IsBusyFetchingVirtualAndStoreProducts = false;
								m_AreVirtualAndStoreProductsReady = true;
								
								SafeSendEvent( VirtualAndStoreProductsLoadedEvent, new EventArgsUser( m_OwnerUser ) );
							});
						});
					}
				});
			}
			catch( InvalidOperationException e )
			{
				Helpers.LogWarning( TAG + ": ParseDoFetchVirtualAndStoreProductsFromServer - Failed with e.Message: " + e.Message );
				
				m_IsBusyFetchingVirtualAndStoreProducts = false;
				
				GenericGuiErrorMessage.Create().Trigger( Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetryFetchVirtualAndStoreProductsFromServer, null, GenericGuiErrorMessage.Style.CancelButton );
			}
		}
		
		protected void ParseRetryFetchVirtualAndStoreProductsFromServer( object data_ )
		{
			ParseDoFetchVirtualAndStoreProductsFromServer();
		}
		
		/// <summary>
		/// Calls the "BuyVirtualProduct" cloud function under a loading blocker that is released
		/// once per attempt: in the queued continuation, or directly in the catch block. A retry
		/// reuses the same parameter dictionary, so any inventory_deltas it carries are sent again.
		/// </summary>
		protected void ParseDoBuyVirtualProduct( Dictionary<string, object> paramsDict_ )
		{
			Helpers.Log( TAG + ": Attempting ParseDoBuyVirtualProduct productId_: '" + paramsDict_["product_id"] + "', quantity: " + paramsDict_["quantity"] + "...");
			
			LoadingBlockerSystem.instance.IncrementRefCount("Purchasing...");
			DateTime startDateTime = DateTime.UtcNow;
			try
			{
				ParseCloud.CallFunctionAsync<Dictionary<string, object>>("BuyVirtualProduct",paramsDict_ )
				.ContinueWith(t =>
				              {
					TimeSpan ts = DateTime.UtcNow - startDateTime;
					double totalSeconds = ts.TotalSeconds;

					Loom.QueueOnMainThread(() =>
                                           {
                        LoadingBlockerSystem.instance.DecrementRefCount();
                    });

					if (t.IsFaulted || t.IsCanceled)
					{
                        ParseException error = null;
                        if( t.Exception != null )
                        {
                            foreach( var e in t.Exception.InnerExceptions )
                            {
                                error = e as ParseException;
                                break;
                            }
                        }
                        Loom.QueueOnMainThread(() =>
						{
							Helpers.Log( TAG + ": ParseDoBuyVirtualProduct - took " + totalSeconds + "s.  Failed with error.Message: '" + ((error != null) ? error.Message : null) + "', and error.Code: " + ((error != null) ? error.Code.ToString() : null));
                            
                            NetErrorSystem.instance.AddError(ParseRetryBuyVirtualProduct, paramsDict_);
						});
					}
					else
					{
						var responseDict = t.Result;
						
						// Stays -1 when the reply has no "lanviria_status", which leads to the
						// generic retry branch.
						int lanviriaStatus = -1;
						object objLanviriaStatus = null;
						if( responseDict.TryGetValue( "lanviria_status", out objLanviriaStatus ) )
						{
							lanviriaStatus = Convert.ToInt32( objLanviriaStatus );
						}
						
						Helpers.Log( TAG + ": ParseDoBuyVirtualProduct - took " + totalSeconds + "s trying to buy  productId: '" + paramsDict_[ "product_id" ] + "', quantity: " + paramsDict_[ "quantity" ] + ".  responseDict: " + MiniJSON.Json.Serialize( responseDict ) );
						
						if( lanviriaStatus == 200 )
						{							
							Loom.QueueOnMainThread(() =>
							{
								Helpers.Log( TAG + ": ParseDoBuyVirtualProduct - SUCCESS!  Bought productId: '" + paramsDict_["product_id"] + "', quantity: " + paramsDict_["quantity"] + ".  Going to update our local inventory..." );
								
								// DistributeResponseData receives the whole reply after the ready
								// flag is set again.
								m_IsInventoryReady = true;
								m_OwnerUser.userBaasShim.DistributeResponseData( responseDict );

								SendVirtualProductPurchasedAnalytics( paramsDict_ );
								
								SafeSendEvent( VirtualProductPurchasedEvent, new EventArgsUser( m_OwnerUser ) );
							});
						}
						else
						{
							string lanviriaMessage = null;
							object objLanviriaMessage = null;
							if( responseDict.TryGetValue( "lanviria_message", out objLanviriaMessage ) )
							{
								lanviriaMessage = objLanviriaMessage.ToString();
							}										
							Helpers.Log( TAG + ": ParseDoBuyVirtualProduct - failed with lanviriaStatus: " + lanviriaStatus + " and lanviriaMessage: " + lanviriaMessage + ", while trying to buy productId: '" + paramsDict_["product_id"] + "', quantity: " + paramsDict_["quantity"] );
							
							// The 704, 705 and 707 branches re-enable the inventory without a
							// retry. The 705 and 707 branches also refetch the catalogue because
							// the popup reports a changed price or quantity.
							if( lanviriaStatus == 704 )
							{
								Loom.QueueOnMainThread(() =>
								{
									m_IsInventoryReady = true;
									
									SafeSendEvent( NeedMoreCoinsEvent, new EventArgsUser( m_OwnerUser ) );
									
									m_GenericGuiErrorMessage = GenericGuiErrorMessage.Create();
									m_GenericGuiErrorMessage.Trigger( "Sorry, you don't have enough coins.  Please purchase some more." );
								});
							}
							else if( lanviriaStatus == 705 )
							{
								Loom.QueueOnMainThread(() =>
								{
									m_IsInventoryReady = true;
									FetchVirtualAndStoreProductsFromServer();
									
									m_GenericGuiErrorMessage = GenericGuiErrorMessage.Create();
									m_GenericGuiErrorMessage.Trigger( "Sorry, the price has changed.  Please note the new price and try again." );
								});
							}
							else if( lanviriaStatus == 707 )
							{
								Loom.QueueOnMainThread(() =>
								{
									m_IsInventoryReady = true;
									FetchVirtualAndStoreProductsFromServer();

									m_GenericGuiErrorMessage = GenericGuiErrorMessage.Create();
									m_GenericGuiErrorMessage.Trigger( "Sorry, the offer's quantity of goods has changed.  Please note the new quantity and try again." );
								});
							}
							else
							{
								Loom.QueueOnMainThread(() =>
								{
									Helpers.LogWarning( TAG + ": ParseDoBuyVirtualProduct - took " + totalSeconds + "s.  Failed with lanviria_status: " + lanviriaStatus );
									
									// Any other status, including -1, is offered for retry with
									// the same parameters and the status number shown.
									NetErrorSystem.instance.AddError(ParseRetryBuyVirtualProduct, paramsDict_, "LANVIRIA Status: " + lanviriaStatus);
								});
							}
						}
					}
				});
			}
			catch( InvalidOperationException e )
			{
                LoadingBlockerSystem.instance.DecrementRefCount();
                m_IsInventoryReady = true;
				Helpers.Log( TAG + ": ParseDoBuyVirtualProduct - Failed with e.Message: " + e.Message );
			}
		}

		/// <summary>
		/// Adapter for NetErrorSystem, which hands back the stored parameters as object.
		/// </summary>
		protected void ParseRetryBuyVirtualProduct( object data_ )
		{
			ParseDoBuyVirtualProduct( data_ as Dictionary<string, object> );
		}
		
		/// <summary>
		/// Raises a loading blocker and starts the IAP purchase; the callback only logs the result.
		/// </summary>
		protected void ParseBuyStoreProduct( InventoryStoreProductEntry inventoryStoreProductEntry_ )
		{
			LoadingBlockerSystem.instance.IncrementRefCount("Contacting Store...");
			IAP.purchaseConsumableProduct(inventoryStoreProductEntry_.storeProductIdentifier, (didSucceed, error) => {
                if( didSucceed )
                {
                    Helpers.Log( TAG + ": ParseBuyStoreProduct purchasing product " + inventoryStoreProductEntry_.storeProductIdentifier + " result: " + didSucceed );
                }
                else
                {
                    Helpers.Log( TAG + ": ParseBuyStoreProduct purchasing product " + inventoryStoreProductEntry_.storeProductIdentifier + " result: " + didSucceed + ". error: " +  error);
                }

            });
		}

		/// <summary>
		/// Raises StoreProductPurchasedEvent for the owning user.
		/// </summary>
		protected void SendStoreProductPurchasedEvent()
		{
			SafeSendEvent( StoreProductPurchasedEvent, new EventArgsUser( m_OwnerUser ) );
		}

		//SEND ANALYTICS ON PURCHASE:
		private void SendVirtualProductPurchasedAnalytics( Dictionary<string, object> dict_ )
		{
			// The login and exclusion checks use Main.instance.user, not m_OwnerUser. The event
			// carries every purchase parameter as a string, including serialized inventory_deltas
			// when present.
			if( !Main.instance.user.isFullyLoggedIn || Main.instance.user.IsExcludeFromAnalyticis() || dict_ == null )
			{
				return;
			}

			Dictionary<string, string> analyticsParamDict = Helpers.ConvertDictionaryTypeToStringString( dict_ );

			FlurryAnalytics.logEventWithParameters( "virtual_product_purchase", analyticsParamDict, false );
		}

		/// <summary>
		/// Logs a single "product" parameter under the same login and exclusion checks.
		/// </summary>
		protected void SendStoreProductPurchasedAnalytics( string productId_ )
		{
			if( !Main.instance.user.isFullyLoggedIn || Main.instance.user.IsExcludeFromAnalyticis() )
			{
				return;
			}
			
			Dictionary<string, string> analyticsParamDict = new Dictionary<string, string>();
			analyticsParamDict[ "product" ] = productId_;
			
			FlurryAnalytics.logEventWithParameters( "store_product_purchase", analyticsParamDict, false );
		}
		#endregion
	}
}
