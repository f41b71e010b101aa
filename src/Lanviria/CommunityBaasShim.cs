/*
 * Fetches the owner user's community data from a Parse cloud function and broadcasts the response
 * as DataLoadedEvent. A fetch starts when the owner logs in or links Facebook, or when the app
 * returns from the background after the platform refresh interval has passed.
 * ParseFetchAllFromServer allows it only while no fetch is running and the owner is linked and
 * logged in, both in the game and in Facebook. Work done in the continuation that touches logging,
 * events or error handling is queued to the main thread through Loom. Failures go to
 * NetErrorSystem or a GUI error message, and both retry through ParseRetryFetchAllFromServer.
 */
using System;
using System.Collections.Generic;
using Parse;

using UnityEngine;

using MiniJSON;


namespace Lanviria
{
	public class CommunityBaasShim : MonoBehaviour
	{
		public delegate void CommunityBaasShimEventHandler<T> (T args_);
		
		public static event CommunityBaasShimEventHandler<EventArgsUserDict> DataLoadedEvent;
		public static event CommunityBaasShimEventHandler<EventArgsUser> DataClearedEvent;

		private static readonly string	TAG = typeof( CommunityBaasShim ).Name;

		/// <summary>
		/// Starts at MinValue, so the first return from background always finds the refresh
		/// interval elapsed.
		/// </summary>
		private DateTime	m_LastRefreshDateTime = DateTime.MinValue;
		protected User		m_OwnerUser;
		
		/// <summary>
		/// Set when a request starts. It is cleared on success, when the call throws synchronously,
		/// or just before a retry. While it is set, ParseFetchAllFromServer refuses to start a
		/// fetch.
		/// </summary>
		private bool		m_IsBusyFetchingCommunity = false;
		private bool 		m_IsReady = false;

		//
		// Properties
		//
		
		public bool isBusyFetchingCommunity {
			get {
				return m_IsBusyFetchingCommunity;
			}
		}
		
		public DateTime lastRefreshDateTime {
			get {
				return m_LastRefreshDateTime;
			}
		}

		//
		// Properties
		//
		
		public bool isReady {
			get {
				return m_IsReady;
			}
		}
		
		//
		// Protected methods
		//

		protected void SafeSendEvent<T>(CommunityBaasShimEventHandler<T> event_, T args_)
		{
			if( event_ != null ) {
				event_( args_ );
			}
		}

		//
		// SuperClass overrides
		//
		
		private void OnEnable() {
			User.LoggedInEvent					+= HandleFetchAllFromServerEvent;
			User.LinkedWithFacebookEvent		+= HandleFetchAllFromServerEvent;
			
			Main.AppReturnFromBackgroundEvent	+= HandleAppReturnFromBackgroundEvent;
		}

		private void OnDisable() {
			User.LoggedInEvent					-= HandleFetchAllFromServerEvent;
			User.LinkedWithFacebookEvent 		-= HandleFetchAllFromServerEvent;
			
			Main.AppReturnFromBackgroundEvent	-= HandleAppReturnFromBackgroundEvent;
		}


		//
		// Private methods
		//
		
		private void HandleFetchAllFromServerEvent(EventArgsUser args_) {
			// The events are static and every shim hears them, so each shim acts only for its own
			// user.
			if( args_.user == m_OwnerUser) {
				FetchAllFromServer();
			}
		}

		private double 	m_RefreshRate;

		private void HandleAppReturnFromBackgroundEvent(EventArgs args_) {
			if( m_OwnerUser.isFullyLoggedIn) {
				if( Platform.instance.TryGetCommunityRefreshRate( out m_RefreshRate ) ) {

					// The rate is in milliseconds. With 60000 and a last refresh 20 s ago, delta
					// is about +40 s and no fetch happens. Once 60 s have passed, delta reaches
					// zero or below and a fetch starts.
					DateTime refreshable = m_LastRefreshDateTime.AddMilliseconds( m_RefreshRate );
					TimeSpan delta = refreshable - DateTime.UtcNow;

					if (delta <= TimeSpan.Zero) {
						FetchAllFromServer();
					}
				} else {
					// Without a configured rate, every return from background requests a fetch.
					FetchAllFromServer();
				}
			}
		}


		//
		// Public Methods
		//
		
		public static CommunityBaasShim Create(User ownerUser_) {
			CommunityBaasShim communityBaasShim = ownerUser_.gameObject.AddComponent<CommunityBaasShim>();
			communityBaasShim.m_OwnerUser = ownerUser_;

			return communityBaasShim;
		}

		public void DistributeResponseData(Dictionary<string, object> dict_) {
			if( dict_ != null && dict_.Count > 0 ) {
				Helpers.Log( TAG + ": DistributeResponseData - is about to distribute data: " + Json.Serialize( dict_ ) );

				SafeSendEvent( DataLoadedEvent, new EventArgsUserDict( m_OwnerUser, dict_ ) );
			}
		}

		public void FetchAllFromServer() {
			ParseFetchAllFromServer();
		}
		
		//
		// Private methods


		private void ParseFetchAllFromServer() {
			if( !m_IsBusyFetchingCommunity && m_OwnerUser.isBaasLinkedWithFacebook && m_OwnerUser.isFullyLoggedIn && m_OwnerUser.isLoggedIntoFb) {
				ParseDoFetchAllFromServer();
			}
		}
		
		/// <summary>
		/// isRetry_ marks calls from the retry path. Those calls hold a LoadingBlockerSystem
		/// reference for the length of the request, released once either in the continuation or in
		/// the catch.
		/// </summary>
		private void ParseDoFetchAllFromServer(bool isRetry_ = false) {
			m_IsBusyFetchingCommunity = true;
			Helpers.Log( TAG + ": Attempting ParseDoFetchAllFromServer..." );

			DateTime	startDateTime;

			m_IsReady = false;
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict["fb_access_token"]	= FB.AccessToken;
			paramsDict["fb_id"]				= FB.UserId;

			if( isRetry_ ) {
				LoadingBlockerSystem.instance.IncrementRefCount( "Syncing..." );
			}

			try {
				startDateTime = DateTime.UtcNow;


				// The continuation is not assumed to run on Unity's main thread, which is why its
				// Unity-facing work is queued through Loom.
				ParseCloud.CallFunctionAsync<Dictionary<string, object>>( "GetCommunity", paramsDict ).ContinueWith(
					t => {
						TimeSpan deltaSpan 	= (DateTime.UtcNow - startDateTime);
						double totalSeconds = deltaSpan.TotalSeconds;
						
						if( isRetry_ ) {
							Loom.QueueOnMainThread( () => {
								LoadingBlockerSystem.instance.DecrementRefCount();
							});
						}

						if(t.IsFaulted || t.IsCanceled) {
							ParseException error = null;
							
							if( null != t.Exception ) {
								// Only the first inner exception is examined. If it is not a
								// ParseException, error stays null and the log shows an empty
								// message and code.
								foreach( Exception e in t.Exception.InnerExceptions ) {
									error = e as ParseException;
									break;
								}
							}

							Loom.QueueOnMainThread( () => {
								Helpers.Log( TAG + ": ParseDoFetchAllFromServer - took "
								            + totalSeconds + "s.  Failed with error.Message: '" + ( ( error != null ) ? error.Message : null ) + "', and error.Code: " + ( ( error != null ) ? error.Code.ToString() : null ) );

								NetErrorSystem.instance.AddError( ParseRetryFetchAllFromServer, null );
							});

						} else {
							Dictionary<string, object> responseDict = t.Result;
							// A response without lanviria_status keeps -1 and so takes the error
							// branch below.
							int lanviriaStatus = -1;

							object lanviriaStatusObj;
							if( responseDict.TryGetValue( "lanviria_status", out lanviriaStatusObj ) ) {
								lanviriaStatus = Convert.ToInt32( lanviriaStatusObj );
							}
							
							if( lanviriaStatus == 200 ) {

								// success!
								m_LastRefreshDateTime = DateTime.UtcNow;
								// The ready flag and refresh time are set on the continuation's
								// thread, while the busy flag is cleared later inside the queued
								// main-thread action.
								m_IsReady = true;

								Loom.QueueOnMainThread( () => {
									Helpers.Log( TAG + ": ParseDoFetchAllFromServer - took "
								            + totalSeconds + "s.  SUCCESS!" );

									DistributeResponseData( responseDict );

									m_OwnerUser.SendFinishedAcquiringFriendsEvent();
									m_IsBusyFetchingCommunity = false;
								});

							} else if( lanviriaStatus != 850 ) {
								// poop..

								Loom.QueueOnMainThread( () => {
									Helpers.Log( TAG + ": ParseDoFetchAllFromServer - took "
								            + totalSeconds + "s.  Failed with lanviria_status: " + lanviriaStatus );
									
									NetErrorSystem.instance.AddError( ParseRetryFetchAllFromServer, paramsDict, "LANVIRIA Status: " + lanviriaStatus );
								});
							}
						}
					}
				);
			} catch(System.InvalidOperationException e) {
				if( isRetry_ ) {
					LoadingBlockerSystem.instance.DecrementRefCount();
				}

				Helpers.Log( TAG + ": ParseDoFetchAllFromServer - Failed with e.Message: " + e.Message );

				m_IsBusyFetchingCommunity = false;
				GenericGuiErrorMessage.Create().Trigger( Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetryFetchAllFromServer, null, GenericGuiErrorMessage.Style.CancelButton );
			}
		}
		
		private void ParseRetryFetchAllFromServer(object data_) {
			// Calls the request directly, skipping the checks in ParseFetchAllFromServer, with
			// isRetry_ set so the loading blocker is shown.
			m_IsBusyFetchingCommunity = false;
			ParseDoFetchAllFromServer( true );
		}
	}
}
