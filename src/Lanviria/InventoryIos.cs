using Prime31;
using System;
using System.Collections.Generic;
using Parse;

namespace Lanviria
{
	/// <summary>
	/// The Inventory that Create adds: finishes App Store purchases. Inventory.BuyStoreProduct
	/// raises the "Contacting Store..." blocker and asks the store; StoreKit's answer arrives here.
	/// A paid transaction is handed to the server, which credits the pack's coins and returns the
	/// inventory; every outcome drops the blocker once.
	/// </summary>
	public class InventoryIos : Inventory
	{
		static readonly private string TAG = typeof(InventoryIos).Name;

		#region Event Regulation
		protected override void OnEnable()
		{
			base.OnEnable();
			StoreKitManager.purchaseSuccessfulEvent += HandleStoreKitPurchaseSuccessfulEvent;
			StoreKitManager.purchaseFailedEvent += HandleStoreKitPurchaseFailedEvent;
			StoreKitManager.purchaseCancelledEvent += HandleStoreKitPurchaseFailedEvent;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			StoreKitManager.purchaseSuccessfulEvent -= HandleStoreKitPurchaseSuccessfulEvent;
			StoreKitManager.purchaseFailedEvent -= HandleStoreKitPurchaseFailedEvent;
			StoreKitManager.purchaseCancelledEvent -= HandleStoreKitPurchaseFailedEvent;
		}
		#endregion

		#region Events Callbacks
		/// <summary>
		/// The catalogue (coin prices, store packs) is asked for once the user is in, so the menus
		/// that buy with coins find it loaded.
		/// </summary>
		protected override void HandleUserLoggedInEvent( EventArgsUser args_ )
		{
			if( args_.user == m_OwnerUser )
			{
				FetchVirtualAndStoreProductsFromServer();
			}
		}

		private void HandleStoreKitPurchaseSuccessfulEvent( StoreKitTransaction transaction_ )
		{
			Helpers.Log( TAG + ": Store says product " + transaction_.productIdentifier + " is paid, transaction " + transaction_.transactionIdentifier );

			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict[ "product_id" ] = transaction_.productIdentifier;
			paramsDict[ "transaction_id" ] = transaction_.transactionIdentifier;

			ParseDoCompleteStorePurchase( paramsDict );
		}

		/// <summary>
		/// Unpaid, failed or cancelled: nothing was charged, so there is nothing to retry.
		/// </summary>
		private void HandleStoreKitPurchaseFailedEvent( string error_ )
		{
			Helpers.Log( TAG + ": Store purchase not completed: " + error_ );

			LoadingBlockerSystem.instance.DecrementRefCount();

			m_GenericGuiErrorMessage = GenericGuiErrorMessage.Create();
			m_GenericGuiErrorMessage.Trigger( "Sorry, the purchase couldn't be completed.  You have not been charged." );
		}
		#endregion

		#region Parse Interface
		/// <summary>
		/// The store has been paid, so a failure here queues a retry rather than giving up. A retry
		/// raises the blocker again; every completion drops it.
		/// </summary>
		protected void ParseDoCompleteStorePurchase( Dictionary<string, object> paramsDict_ )
		{
			Helpers.Log( TAG + ": Attempting ParseDoCompleteStorePurchase productId: '" + paramsDict_[ "product_id" ] + "'..." );

			DateTime startDateTime = DateTime.UtcNow;
			try
			{
				ParseCloud.CallFunctionAsync<Dictionary<string, object>>( "CompleteStorePurchase", paramsDict_ )
				.ContinueWith( t =>
				{
					double totalSeconds = ( DateTime.UtcNow - startDateTime ).TotalSeconds;

					Loom.QueueOnMainThread( () =>
					{
						LoadingBlockerSystem.instance.DecrementRefCount();
					});

					if( t.IsFaulted || t.IsCanceled )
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
						Loom.QueueOnMainThread( () =>
						{
							Helpers.Log( TAG + ": ParseDoCompleteStorePurchase - took " + totalSeconds + "s.  Failed with error.Message: '" + ( ( error != null ) ? error.Message : null ) + "', and error.Code: " + ( ( error != null ) ? error.Code.ToString() : null ) );

							NetErrorSystem.instance.AddError( ParseRetryCompleteStorePurchase, paramsDict_ );
						});
					}
					else
					{
						var responseDict = t.Result;

						int lanviriaStatus = -1;
						object objLanviriaStatus = null;
						if( responseDict != null && responseDict.TryGetValue( "lanviria_status", out objLanviriaStatus ) )
						{
							lanviriaStatus = Convert.ToInt32( objLanviriaStatus );
						}

						if( lanviriaStatus == 200 )
						{
							Loom.QueueOnMainThread( () =>
							{
								Helpers.Log( TAG + ": ParseDoCompleteStorePurchase - took " + totalSeconds + "s.  SUCCESS!  Going to update our local inventory..." );

								// The reply carries the credited inventory.
								m_OwnerUser.userBaasShim.DistributeResponseData( responseDict );

								SendStoreProductPurchasedAnalytics( paramsDict_[ "product_id" ] as string );
								SendStoreProductPurchasedEvent();
							});
						}
						else
						{
							Loom.QueueOnMainThread( () =>
							{
								Helpers.LogWarning( TAG + ": ParseDoCompleteStorePurchase - took " + totalSeconds + "s.  Failed with lanviria_status: " + lanviriaStatus );

								NetErrorSystem.instance.AddError( ParseRetryCompleteStorePurchase, paramsDict_, "LANVIRIA Status: " + lanviriaStatus );
							});
						}
					}
				});
			}
			catch( InvalidOperationException e )
			{
				LoadingBlockerSystem.instance.DecrementRefCount();
				Helpers.Log( TAG + ": ParseDoCompleteStorePurchase - Failed with e.Message: " + e.Message );

				GenericGuiErrorMessage.Create().Trigger( Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetryCompleteStorePurchase, paramsDict_, GenericGuiErrorMessage.Style.CancelButton );
			}
		}

		protected void ParseRetryCompleteStorePurchase( object data_ )
		{
			LoadingBlockerSystem.instance.IncrementRefCount( "Contacting Store..." );
			ParseDoCompleteStorePurchase( data_ as Dictionary<string, object> );
		}
		#endregion
	}
}
