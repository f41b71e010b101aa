using System;
using System.Collections.Generic;
using Parse;

using UnityEngine;

using MiniJSON;


namespace Lanviria
{
	/// <summary>
	/// The User's side of the Parse backend: logs in (the saved session, a new anonymous user, or
	/// Facebook), links and unlinks Facebook, fetches all the user's data for its listeners and
	/// sends the changes they hand over back to the server.
	/// </summary>
	public class UserBaasShim : MonoBehaviour
	{
		public delegate void UserBaasShimEventHandler<T> (T args_);

		/// <summary>A full fetch has started: listeners' server data is stale until DataLoadedEvent.</summary>
		public static event UserBaasShimEventHandler<EventArgsUser> FetchingAllDataFromServerEvent;
		public static event UserBaasShimEventHandler<EventArgsUserDict> DataLoadedEvent;
		/// <summary>SyncWithServer is gathering: listeners hand their changes to AddOrReplaceDataToSend.</summary>
		public static event UserBaasShimEventHandler<EventArgsUser> RequestDataToSyncEvent;

		private static readonly string	TAG = typeof( UserBaasShim ).Name;

		/// <summary>What the Facebook login under way is for.</summary>
		private enum FbRequest { None, LogIn, Link }

		protected User		m_OwnerUser;

		private FbRequest	m_FbRequest = FbRequest.None;
		private bool		m_IsBusyLoggingIn = false;
		private bool		m_IsLoggingInWithFacebook = false;

		/// <summary>Key ("inventory_deltas", ...) to the copy handed over, until the next send.</summary>
		private Dictionary<string, object> m_DataToSendDict = new Dictionary<string, object>();

		//
		// Protected methods
		//

		protected void SafeSendEvent<T>(UserBaasShimEventHandler<T> event_, T args_)
		{
			if( event_ != null ) {
				event_( args_ );
			}
		}

		//
		// SuperClass overrides
		//

		private void OnEnable() {
			User.FbLoggedInEvent	+= HandleFbLoggedInEvent;
			User.FbLogInFailedEvent	+= HandleFbLogInFailedEvent;
		}

		private void OnDisable() {
			User.FbLoggedInEvent	-= HandleFbLoggedInEvent;
			User.FbLogInFailedEvent	-= HandleFbLogInFailedEvent;
		}

		//
		// Private methods
		//

		/// <summary>
		/// Facebook logins that this shim did not ask for (a restored session) are ignored.
		/// </summary>
		private void HandleFbLoggedInEvent(EventArgsUser args_) {
			if( args_.user == m_OwnerUser ) {
				FbRequest request = m_FbRequest;
				m_FbRequest = FbRequest.None;

				if( request == FbRequest.LogIn ) {
					ParseLogInWithFacebook();
				} else if( request == FbRequest.Link ) {
					ParseLinkWithFacebook();
				}
			}
		}

		/// <summary>
		/// User has already shown Facebook's error message.
		/// </summary>
		private void HandleFbLogInFailedEvent(EventArgsUser args_) {
			if( args_.user == m_OwnerUser ) {
				FbRequest request = m_FbRequest;
				m_FbRequest = FbRequest.None;

				if( request == FbRequest.LogIn ) {
					m_IsBusyLoggingIn = false;
					m_OwnerUser.SendLogInFailedEvent();
				} else if( request == FbRequest.Link ) {
					m_OwnerUser.SendLinkWithFacebookFailedEvent();
				}
			}
		}

		//
		// Public Methods
		//

		public static UserBaasShim Create(User ownerUser_) {
			UserBaasShim userBaasShim = ownerUser_.gameObject.AddComponent<UserBaasShim>();
			userBaasShim.m_OwnerUser = ownerUser_;

			return userBaasShim;
		}

		/// <summary>
		/// Forgets any login under way and the data waiting to be sent.
		/// </summary>
		public void Clear() {
			Helpers.Log( TAG + ": Clear" );
			m_FbRequest = FbRequest.None;
			m_IsBusyLoggingIn = false;
			m_IsLoggingInWithFacebook = false;
			m_DataToSendDict.Clear();
		}

		/// <summary>
		/// Ends in user.SendLoggedInEvent once the user's data is loaded, or in
		/// user.SendLogInFailedEvent. Further calls while one is under way are ignored.
		/// </summary>
		public void LogIn(bool withFacebook_) {
			if( m_IsBusyLoggingIn ) {
				Helpers.Log( TAG + ": LogIn - already logging in" );
				return;
			}
			m_IsBusyLoggingIn = true;
			m_IsLoggingInWithFacebook = withFacebook_;

			if( withFacebook_ ) {
				// Answered by HandleFbLoggedInEvent or HandleFbLogInFailedEvent.
				m_FbRequest = FbRequest.LogIn;
				m_OwnerUser.FbLogIn();
			} else if( ParseUser.CurrentUser != null ) {
				Helpers.Log( TAG + ": LogIn - reusing the Parse session of " + ParseUser.CurrentUser.ObjectId );
				HandleParseLoggedIn();
			} else {
				ParseSignUpAnonymousUser();
			}
		}

		public void LogOut() {
			if( ParseUser.CurrentUser != null ) {
				Helpers.Log( TAG + ": LogOut - logging out " + ParseUser.CurrentUser.ObjectId );
				ParseUser.LogOut();
				m_OwnerUser.SendLoggedOutEvent();
			} else {
				Helpers.Log( TAG + ": LogOut - no Parse user is logged in" );
				m_OwnerUser.SendLogOutFailedEvent();
			}
		}

		/// <summary>
		/// Logs into Facebook first, then links the current Parse user with that identity.
		/// </summary>
		public void LinkWithFacebook() {
			m_FbRequest = FbRequest.Link;
			m_OwnerUser.FbLogIn();
		}

		public void UnlinkWithFacebook() {
			Helpers.Log( TAG + ": Attempting UnlinkWithFacebook..." );

			ParseFacebookUtils.UnlinkAsync( ParseUser.CurrentUser ).ContinueWith(
				t => {
					Loom.QueueOnMainThread( () => {
						if( t.IsFaulted || t.IsCanceled ) {
							ShowError( "UnlinkWithFacebook", t.Exception );
							m_OwnerUser.SendUnlinkWithFacebookFailedEvent();
						} else {
							Helpers.Log( TAG + ": UnlinkWithFacebook - SUCCESS!" );
							m_OwnerUser.SendUnlinkedWithFacebookEvent();
						}
					});
				}
			);
		}

		/// <summary>
		/// Called by listeners of RequestDataToSyncEvent. A copy is kept, since they clear their
		/// dictionary right after.
		/// </summary>
		public void AddOrReplaceDataToSend(string key_, Dictionary<string, object> dict_) {
			m_DataToSendDict[key_] = new Dictionary<string, object>( dict_ );
		}

		/// <summary>
		/// Gathers the listeners' changes and sends them; the server's updated data then comes
		/// back through a full fetch. Nothing is sent when nobody has changes.
		/// </summary>
		public void SyncWithServer() {
			SafeSendEvent( RequestDataToSyncEvent, new EventArgsUser( m_OwnerUser ) );

			if( m_DataToSendDict.Count > 0 ) {
				Dictionary<string, object> paramsDict = new Dictionary<string, object>( m_DataToSendDict );
				m_DataToSendDict.Clear();

				ParseDoSyncWithServer( paramsDict );
			}
		}

		/// <summary>
		/// Hands a server reply (a full fetch, a purchase, ...) to the listeners, which each take
		/// their own keys.
		/// </summary>
		public void DistributeResponseData(Dictionary<string, object> dict_) {
			if( dict_ != null && dict_.Count > 0 ) {
				Helpers.Log( TAG + ": DistributeResponseData - is about to distribute data: " + Json.Serialize( dict_ ) );

				SafeSendEvent( DataLoadedEvent, new EventArgsUserDict( m_OwnerUser, dict_ ) );
			}
		}

		//
		// Private methods
		//

		/// <summary>
		/// Parse has no anonymous login, so an anonymous user is a user signed up with a generated
		/// name and password; its session is kept and reused by the next LogIn.
		/// </summary>
		private void ParseSignUpAnonymousUser() {
			Helpers.Log( TAG + ": Attempting ParseSignUpAnonymousUser..." );

			ParseUser user = new ParseUser {
				Username = Guid.NewGuid().ToString( "N" ),
				Password = Guid.NewGuid().ToString( "N" )
			};

			user.SignUpAsync().ContinueWith(
				t => {
					Loom.QueueOnMainThread( () => {
						if( t.IsFaulted || t.IsCanceled ) {
							HandleParseLogInFailed( "ParseSignUpAnonymousUser", t.Exception );
						} else {
							HandleParseLoggedIn();
						}
					});
				}
			);
		}

		private void ParseLogInWithFacebook() {
			Helpers.Log( TAG + ": Attempting ParseLogInWithFacebook..." );

			ParseFacebookUtils.LogInAsync( FB.UserId, FB.AccessToken, FB.AccessTokenExpiresAt ).ContinueWith(
				t => {
					Loom.QueueOnMainThread( () => {
						if( t.IsFaulted || t.IsCanceled ) {
							HandleParseLogInFailed( "ParseLogInWithFacebook", t.Exception );
						} else {
							HandleParseLoggedIn();
						}
					});
				}
			);
		}

		private void ParseLinkWithFacebook() {
			Helpers.Log( TAG + ": Attempting ParseLinkWithFacebook..." );

			ParseFacebookUtils.LinkAsync( ParseUser.CurrentUser, FB.UserId, FB.AccessToken, FB.AccessTokenExpiresAt ).ContinueWith(
				t => {
					Loom.QueueOnMainThread( () => {
						if( t.IsFaulted || t.IsCanceled ) {
							ShowError( "ParseLinkWithFacebook", t.Exception );
							m_OwnerUser.SendLinkWithFacebookFailedEvent();
						} else {
							Helpers.Log( TAG + ": ParseLinkWithFacebook - SUCCESS!" );
							m_OwnerUser.progression.SetHasEverConnectedToFacebook( true );
							m_OwnerUser.SendLinkedWithFacebookEvent();
						}
					});
				}
			);
		}

		/// <summary>
		/// On the main thread, with a Parse user current: local progression first, then the
		/// server's data; the login completes when the fetch does.
		/// </summary>
		private void HandleParseLoggedIn() {
			Helpers.Log( TAG + ": Logged into Parse as " + m_OwnerUser.baasId );

			m_OwnerUser.progression.LoadFromLocal();
			if( m_IsLoggingInWithFacebook ) {
				m_OwnerUser.progression.SetHasEverConnectedToFacebook( true );
			}

			ParseDoFetchAllFromServer();
		}

		private void HandleParseLogInFailed(string what_, Exception exception_) {
			m_IsBusyLoggingIn = false;
			ShowError( what_, exception_ );
			m_OwnerUser.SendLogInFailedEvent();
		}

		private void ShowError(string what_, Exception exception_) {
			string message = exception_ != null ? exception_.Message : null;
			ParseException error = null;
			if( exception_ is AggregateException ) {
				// Only the first inner exception is reported.
				foreach( Exception e in ((AggregateException)exception_).InnerExceptions ) {
					message = e.Message;
					error = e as ParseException;
					break;
				}
			}

			Helpers.Log( TAG + ": " + what_ + " - Failed with error.Message: '" + message + "', and error.Code: " + ((error != null) ? error.Code.ToString() : null) );

			GenericGuiErrorMessage.Create().Trigger( "Sorry, something went wrong.\n" + message );
		}

		/// <summary>
		/// Only retries show the blocking "Syncing..." overlay, as in CommunityBaasShim.
		/// </summary>
		private void ParseDoFetchAllFromServer(bool isRetry_ = false) {
			Helpers.Log( TAG + ": Attempting ParseDoFetchAllFromServer..." );

			SafeSendEvent( FetchingAllDataFromServerEvent, new EventArgsUser( m_OwnerUser ) );

			if( isRetry_ ) {
				LoadingBlockerSystem.instance.IncrementRefCount( "Syncing..." );
			}

			DateTime startDateTime = DateTime.UtcNow;
			try {
				ParseCloud.CallFunctionAsync<Dictionary<string, object>>( "FetchAllUserData", new Dictionary<string, object>() ).ContinueWith(
					t => {
						double totalSeconds = (DateTime.UtcNow - startDateTime).TotalSeconds;

						if( isRetry_ ) {
							Loom.QueueOnMainThread( () => {
								LoadingBlockerSystem.instance.DecrementRefCount();
							});
						}

						if( t.IsFaulted || t.IsCanceled ) {
							Loom.QueueOnMainThread( () => {
								Helpers.Log( TAG + ": ParseDoFetchAllFromServer - took " + totalSeconds + "s.  Failed with: " + t.Exception );

								NetErrorSystem.instance.AddError( ParseRetryFetchAllFromServer, null );
							});
						} else {
							Dictionary<string, object> responseDict = t.Result;
							int lanviriaStatus = ReadLanviriaStatus( responseDict );

							Loom.QueueOnMainThread( () => {
								if( lanviriaStatus == 200 ) {
									Helpers.Log( TAG + ": ParseDoFetchAllFromServer - took " + totalSeconds + "s.  SUCCESS!" );

									DistributeResponseData( responseDict );

									if( m_IsBusyLoggingIn ) {
										m_IsBusyLoggingIn = false;
										m_OwnerUser.SendLoggedInEvent();
									}
								} else {
									Helpers.Log( TAG + ": ParseDoFetchAllFromServer - took " + totalSeconds + "s.  Failed with lanviria_status: " + lanviriaStatus );

									NetErrorSystem.instance.AddError( ParseRetryFetchAllFromServer, null, "LANVIRIA Status: " + lanviriaStatus );
								}
							});
						}
					}
				);
			} catch(System.InvalidOperationException e) {
				if( isRetry_ ) {
					LoadingBlockerSystem.instance.DecrementRefCount();
				}

				Helpers.Log( TAG + ": ParseDoFetchAllFromServer - Failed with e.Message: " + e.Message );

				GenericGuiErrorMessage.Create().Trigger( Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetryFetchAllFromServer, null, GenericGuiErrorMessage.Style.CancelButton );
			}
		}

		private void ParseRetryFetchAllFromServer(object data_) {
			ParseDoFetchAllFromServer( true );
		}

		/// <summary>
		/// The server applies the changes; a full fetch then brings its data back to the
		/// listeners, which stay not ready until it does. A failure keeps the same changes for the
		/// retry.
		/// </summary>
		private void ParseDoSyncWithServer(Dictionary<string, object> paramsDict_, bool isRetry_ = false) {
			Helpers.Log( TAG + ": Attempting ParseDoSyncWithServer with: " + Json.Serialize( paramsDict_ ) );

			if( isRetry_ ) {
				LoadingBlockerSystem.instance.IncrementRefCount( "Syncing..." );
			}

			DateTime startDateTime = DateTime.UtcNow;
			try {
				ParseCloud.CallFunctionAsync<Dictionary<string, object>>( "SyncUserData", paramsDict_ ).ContinueWith(
					t => {
						double totalSeconds = (DateTime.UtcNow - startDateTime).TotalSeconds;

						if( isRetry_ ) {
							Loom.QueueOnMainThread( () => {
								LoadingBlockerSystem.instance.DecrementRefCount();
							});
						}

						if( t.IsFaulted || t.IsCanceled ) {
							Loom.QueueOnMainThread( () => {
								Helpers.Log( TAG + ": ParseDoSyncWithServer - took " + totalSeconds + "s.  Failed with: " + t.Exception );

								NetErrorSystem.instance.AddError( ParseRetrySyncWithServer, paramsDict_ );
							});
						} else {
							int lanviriaStatus = ReadLanviriaStatus( t.Result );

							Loom.QueueOnMainThread( () => {
								if( lanviriaStatus == 200 ) {
									Helpers.Log( TAG + ": ParseDoSyncWithServer - took " + totalSeconds + "s.  SUCCESS!" );

									ParseDoFetchAllFromServer();
								} else {
									Helpers.Log( TAG + ": ParseDoSyncWithServer - took " + totalSeconds + "s.  Failed with lanviria_status: " + lanviriaStatus );

									NetErrorSystem.instance.AddError( ParseRetrySyncWithServer, paramsDict_, "LANVIRIA Status: " + lanviriaStatus );
								}
							});
						}
					}
				);
			} catch(System.InvalidOperationException e) {
				if( isRetry_ ) {
					LoadingBlockerSystem.instance.DecrementRefCount();
				}

				Helpers.Log( TAG + ": ParseDoSyncWithServer - Failed with e.Message: " + e.Message );

				GenericGuiErrorMessage.Create().Trigger( Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetrySyncWithServer, paramsDict_, GenericGuiErrorMessage.Style.CancelButton );
			}
		}

		private void ParseRetrySyncWithServer(object data_) {
			ParseDoSyncWithServer( data_ as Dictionary<string, object>, true );
		}

		/// <summary>
		/// -1 when the reply has no lanviria_status.
		/// </summary>
		private static int ReadLanviriaStatus(Dictionary<string, object> responseDict_) {
			object lanviriaStatusObj;
			if( responseDict_ != null && responseDict_.TryGetValue( "lanviria_status", out lanviriaStatusObj ) ) {
				return Convert.ToInt32( lanviriaStatusObj );
			}
			return -1;
		}
	}
}
