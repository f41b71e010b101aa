/*
 * Central user component: Create attaches it to the Main game object along with its subsystem
 * components, and starts GameCenter authentication. Parse log-in, log-out and Facebook linking are
 * forwarded to UserBaasShim. The public Send*Event methods raise the matching static events for
 * whichever code completes those operations. The Facebook SDK session is handled here: FbInit and
 * FbLogIn call each other until the SDK is initialised, then the login callback raises
 * FbLoggedInEvent or FbLogInFailedEvent. Busy flags let callers see whether a Facebook login or
 * GameCenter authentication is still pending.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Evsaria;

namespace Lanviria
{
	public class User : MonoBehaviour
	{
		#region EventHandlers

		public delegate void UserEventHandler<T>(T args_);

		#endregion

		#region Events

		/// <summary>
		/// These events are static, so a handler hears from any User instance and stays attached
		/// after this component is destroyed until it unsubscribes. Each one carries the sending
		/// User in EventArgsUser.
		/// </summary>
		public static event UserEventHandler<EventArgsUser> LoggedInEvent,
															LogInFailedEvent,
															LoggedOutEvent,
															LogOutFailedEvent,
															LinkedWithFacebookEvent,
															LinkWithFacebookFailedEvent,
															UnlinkedWithFacebookEvent,
															UnlinkWithFacebookFailedEvent;
		
		public static event UserEventHandler<EventArgsStrings> AcquiredFriendEvent;

		public static event UserEventHandler<EventArgsUser> FinishedAcquiringFriendsEvent;

		public static event UserEventHandler<EventArgsUserSuccessMessage> FbLoginEvent;

		public static event UserEventHandler<EventArgsUser> FbLoggedInEvent, FbLogInFailedEvent;

		public static event UserEventHandler<EventArgsUser> NativePlayerAuthenticatedEvent, NativePlayerFailedToAuthenticateEvent;

		#endregion

		#region Members

		static readonly string TAG = typeof(User).Name;

		/// <summary>
		/// Set just before FB.Init or FB.Login so that the callbacks can log how many seconds the
		/// call took.
		/// </summary>
		DateTime m_ConnectionStartDateTime;

		/// <summary>
		/// Becomes true in FbInitDelegate and is not cleared anywhere in this class. It decides
		/// whether FbLogIn may call FB.Login directly or must first run FbInit.
		/// </summary>
		bool m_FbIsInit;
		bool m_IsBusyRetrievingFriends;
		/// <summary>
		/// True from the start of FbLogIn until FbLogInDelegate, FbInitDelegate or an
		/// already-logged-in check clears it.
		/// </summary>
		bool m_IsBusyLoggingIntoFb;

		UserBaasShim m_UserBaasShim;
		Progression m_Progression;
		Inventory m_Inventory;
		Gifts m_Gifts;
		Energy m_Energy;
		CommunityBaasShim m_CommunityBaasShim;
		CommunityLeaderboardSystem m_CommunityLeaderboardSystem;

		bool m_IsAutoLogin;
		bool m_IsFullyLoggedIn;
		List<string> m_FriendsFbIds;
		bool m_IsBusyAuthenticatingNativePlayer;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the ID only, no company prepended to it, of the Parse User.
		/// </summary>
		public string baasId { get { return (Parse.ParseUser.CurrentUser != null) ? Parse.ParseUser.CurrentUser.ObjectId : "-1"; } }
		/// <summary>
		/// Gives the same "-1" fallback as baasId when there is no Parse user; otherwise it returns
		/// the ObjectId passed through Helpers.StringToHex.
		/// </summary>
		public string baasIdAsHex { get { return (Parse.ParseUser.CurrentUser != null) ? Helpers.StringToHex(Parse.ParseUser.CurrentUser.ObjectId) : "-1"; } }
		public string baasName { get { return (Parse.ParseUser.CurrentUser != null) ? Parse.ParseUser.CurrentUser.Username : "-1"; } }

		public bool isBusyLoggingIntoFb { get { return m_IsBusyLoggingIntoFb; } }

		public bool isLoggedIntoFb { get { return FB.IsLoggedIn; } }

		/// <summary>
		/// Gets the fb identifier.
		/// </summary>
		/// <remarks>The user must be logged into Facebook.</remarks>
		public string fbId { 
			get
			{
				// Returns null rather than throwing when there is no Facebook session, so
				// comparisons against it simply fail.
				return (FB.IsLoggedIn) ? FB.UserId : null;
			}
		}

		public bool hasBaasSessionToken { get { return (Parse.ParseUser.CurrentUser != null); } }

		public UserBaasShim userBaasShim { get { return m_UserBaasShim; } }
		public Progression progression { get { return m_Progression; } }
		public Inventory inventory { get { return m_Inventory; } }
		public Gifts gifts { get { return m_Gifts; } }
		public Energy energy { get { return m_Energy; } }
		public CommunityBaasShim communityBaasShim { get { return m_CommunityBaasShim; } }
		public CommunityLeaderboardSystem communityLeaderboardSystem { get { return m_CommunityLeaderboardSystem; } }

		/// <summary>
		/// A Parse session alone (hasBaasSessionToken) does not make this true; only
		/// SendLoggedInEvent sets it.
		/// </summary>
		public bool isFullyLoggedIn
		{
			get { return m_IsFullyLoggedIn; }
		}

		/// <summary>
		/// CurrentUser is checked first, so IsLinked is never called with null.
		/// </summary>
		public bool isBaasLinkedWithFacebook { get { return (Parse.ParseUser.CurrentUser != null && Parse.ParseFacebookUtils.IsLinked(Parse.ParseUser.CurrentUser)); } }

		public bool isBusyAuthenticatingNativePlayer { get { return m_IsBusyAuthenticatingNativePlayer; } }
		public bool isNativePlayerAuthenticated { get { return GameCenterBinding.isPlayerAuthenticated(); } }

		public string nativePlayerId { get { return GameCenterBinding.playerIdentifier(); } }

		#endregion

		#region Methods

		/// <summary>
		/// A multicast delegate with no subscribers is null, and invoking null throws
		/// NullReferenceException. This check turns raising an event nobody listens to into a
		/// no-op.
		/// </summary>
		protected void SafeSendEvent<T>(UserEventHandler<T> event_, T args_)
		{
			if (event_ != null)
			{
				event_(args_);
			}
		}

		/// <summary>
		/// Returns null, after logging an error, when Main's game object is missing. Each subsystem
		/// is created with the new User so it can call back into it. GameCenter authentication
		/// starts last, once every subsystem field is filled.
		/// </summary>
		public static User Create()
		{
			User retVal = null;
			var gob = Main.instance.gameObject;
			if (gob != null)
			{
				retVal = gob.AddComponent<User>();
				retVal.m_UserBaasShim = UserBaasShim.Create(retVal);
				retVal.m_Progression = Progression.Create(retVal);
				retVal.m_Inventory = Inventory.Create(retVal);
				retVal.m_Gifts = Gifts.Create(retVal);
				retVal.m_Energy = Energy.Create(retVal);
				retVal.m_CommunityBaasShim = CommunityBaasShim.Create(retVal);
				retVal.m_CommunityLeaderboardSystem = CommunityLeaderboardSystem.Create(retVal);

				retVal.InitializeGameCenter();
			}
			else
			{
				Helpers.LogError("No 'Main' Gob found");
			}

			return retVal;
		}

		/// <summary>
		/// Destroys the subsystem components that Create added alongside this one, and drops the
		/// GameCenter handlers that InitializeGameCenter added.
		/// </summary>
		protected void OnDestroy()
		{
			GameCenterManager.playerAuthenticatedEvent -= HandleGameCenterPlayerAuthenticatedEvent;
			GameCenterManager.playerFailedToAuthenticateEvent -= HandleGameCenterFailedToAuthenticateEvent;
			GameCenterManager.playerLoggedOutEvent -= HandleGameCenterPlayerLoggedOutEvent;
			Destroy(m_UserBaasShim);
			Destroy(m_Progression);
			Destroy(m_Inventory);
			Destroy(m_Gifts);
			Destroy(m_Energy);
			Destroy(m_CommunityBaasShim);
			Destroy(m_CommunityLeaderboardSystem);
		}

		/// <summary>
		/// Each of these forwards to the shim; LogInWithFacebook differs from LogIn only in passing
		/// true.
		/// </summary>
		public void Clear() { m_UserBaasShim.Clear(); }
		public void LogIn()	{ m_UserBaasShim.LogIn(false); }
		public void LogInWithFacebook()	{ m_UserBaasShim.LogIn(true); }
		public void LogOut() { m_UserBaasShim.LogOut(); }

		public void LinkWithFacebook()	{ m_UserBaasShim.LinkWithFacebook();	}
		public void UnlinkWithFacebook()	{ m_UserBaasShim.UnlinkWithFacebook();	}

		/// <summary>
		/// Runs FB.Init until the SDK reports it is initialised; after that, a call goes straight
		/// to FbLogIn. Example: the first call starts FB.Init, FbInitDelegate finds no session and
		/// calls FbLogIn, which now sees m_FbIsInit as true and calls FB.Login.
		/// </summary>
		public void FbInit()
		{
			if (m_FbIsInit == true)
			{
				FbLogIn();
			}
			else
			{
				Helpers.Log(TAG + ": FbInit - Attempting to Init Facebook ...");
				m_ConnectionStartDateTime = DateTime.UtcNow;
				FB.Init(FbInitDelegate, FbOnHideUnity, null);
			}
		}

		void FbInitDelegate()
		{
			m_FbIsInit = true;
			Helpers.Log(TAG + ": FbInitDelegate took " + (DateTime.UtcNow - m_ConnectionStartDateTime).TotalSeconds + "s.  Facebook user is logged in: " + FB.IsLoggedIn);
			// A session that was restored during init counts as a login, so FbLoggedInEvent fires
			// without calling FB.Login.
			if (FB.IsLoggedIn == true)
			{
				m_IsBusyLoggingIntoFb = false;
				SafeSendEvent(FbLoggedInEvent, new EventArgsUser(this));
			}
			else
			{
				Helpers.Log(TAG + " FBInitDelegate - is not logged in, so attempting to log in now...");
				FbLogIn();
			}
		}

		public void FbLogIn()
		{
			if (FB.IsLoggedIn == true)
			{
				Helpers.Log(TAG + "FbLogin - is already logged into Facebook");
				m_IsBusyLoggingIntoFb = false;
				SafeSendEvent(FbLoggedInEvent, new EventArgsUser(this));
			}
			else
			{
				// Set before the init branch so the flag covers the whole init-then-login chain.
				m_IsBusyLoggingIntoFb = true;
				if (m_FbIsInit == true)
				{
					Helpers.Log(TAG + ": FbLogin - Attempting to Login to Facebook ...");
					m_ConnectionStartDateTime = DateTime.UtcNow;
					// Requests the user's email and friends-list permissions.
					string permissionsCsv = "email,user_friends";
					FB.Login(permissionsCsv, FbLogInDelegate);
				}
				else
				{
					FbInit();
				}
			}
		}

		void FbLogInDelegate(FBResult result_)
		{
			// Cleared first so the flag is already false when event handlers or the error popup
			// run.
			m_IsBusyLoggingIntoFb = false;

			string genericMsg = null;
			// Errors can be caused by lost connections or user cancellations.
			if (result_.Error != null)
			{
				genericMsg = "Facebook Error Response:\n" + result_.Error;
			}
			else if (!FB.IsLoggedIn)
			{
				genericMsg = "Facebook LogIn cancelled";
			}
			else
			{
				// Success
				genericMsg = FB.UserId + " is logged into Facecbook";
			}
			Helpers.Log(TAG + ": FbLoginDelegate took " + (DateTime.UtcNow - m_ConnectionStartDateTime).TotalSeconds + "s to be called.  User is logged in: " + FB.IsLoggedIn + ".  Msg: " + genericMsg);
			// Success is judged by FB.IsLoggedIn, not by Error being null. A cancelled login has
			// no error but still takes the failure branch, which shows genericMsg to the user
			// before raising FbLogInFailedEvent.
			if (FB.IsLoggedIn == true)
			{
				SafeSendEvent(FbLoggedInEvent, new EventArgsUser(this));
			}
			else
			{
				GenericGuiErrorMessage.Create().Trigger(genericMsg);
				SafeSendEvent(FbLogInFailedEvent, new EventArgsUser(this));
			}
		}

		public void FbLogOut()
		{
			// Does nothing unless the SDK is initialised and logged in, and raises no event either
			// way.
			if (m_FbIsInit == true && FB.IsLoggedIn == true)
			{
				Helpers.Log(TAG + ": Attempting FbLogOut...");
				FB.Logout();
			}
		}

		void FbOnHideUnity(bool isGameShown_)
		{
			Helpers.Log(TAG + ": Is game showing? " + isGameShown_);
		}

		#region Custom.DOTS2

		#region GameCenter

		/// <summary>
		/// Handlers are attached before authenticateLocalPlayer is called. Each of the three
		/// outcomes (success, failure, logout) clears m_IsBusyAuthenticatingNativePlayer.
		/// </summary>
		void InitializeGameCenter()
		{
			GameCenterManager.playerAuthenticatedEvent += HandleGameCenterPlayerAuthenticatedEvent;
			GameCenterManager.playerFailedToAuthenticateEvent += HandleGameCenterFailedToAuthenticateEvent;
			GameCenterManager.playerLoggedOutEvent += HandleGameCenterPlayerLoggedOutEvent;

			m_IsBusyAuthenticatingNativePlayer = true;
			GameCenterBinding.authenticateLocalPlayer();
		}

		void HandleGameCenterPlayerAuthenticatedEvent()
		{
			m_IsBusyAuthenticatingNativePlayer = false;
			Helpers.Log("HandleGameCenterPlayerAuthenticatedEvent");
		}

		void HandleGameCenterFailedToAuthenticateEvent(string error_)
		{
			m_IsBusyAuthenticatingNativePlayer = false;
			Helpers.Log("HandleGameCenterFailedToAuthenticateEvent");
		}

		void HandleGameCenterPlayerLoggedOutEvent()
		{
			m_IsBusyAuthenticatingNativePlayer = false;
			Helpers.Log("HandleGameCenterPlayerLoggedOutEvent");
		}
		#endregion

		#endregion

		#region SendEvents

		/// <summary>
		/// The flag is set before the event is raised so that handlers already see isFullyLoggedIn
		/// as true.
		/// </summary>
		public void SendLoggedInEvent() 
		{ 
			m_IsFullyLoggedIn = true;
			SafeSendEvent(LoggedInEvent, new EventArgsUser(this));
		}

		public void SendLogInFailedEvent() { SafeSendEvent(LogInFailedEvent, new EventArgsUser(this)); }
		public void SendLoggedOutEvent() { SafeSendEvent(LoggedOutEvent, new EventArgsUser(this)); }
		public void SendLogOutFailedEvent() { SafeSendEvent(LogOutFailedEvent, new EventArgsUser(this)); }
		public void SendLinkedWithFacebookEvent() { SafeSendEvent(LinkedWithFacebookEvent, new EventArgsUser(this)); }
		public void SendLinkWithFacebookFailedEvent() { SafeSendEvent(LinkWithFacebookFailedEvent, new EventArgsUser(this)); }
		public void SendUnlinkedWithFacebookEvent() { SafeSendEvent(UnlinkedWithFacebookEvent, new EventArgsUser(this)); }
		public void SendUnlinkWithFacebookFailedEvent() { SafeSendEvent(UnlinkWithFacebookFailedEvent, new EventArgsUser(this)); }

		/// <summary>
		/// Wraps the given array in EventArgsStrings; unlike the other senders, it does not pass
		/// this User.
		/// </summary>
		public void SendAcquiredFriendEvent(string[] strings_) { SafeSendEvent(AcquiredFriendEvent, new EventArgsStrings(strings_)); }
		public void SendFinishedAcquiringFriendsEvent() { SafeSendEvent(FinishedAcquiringFriendsEvent, new EventArgsUser(this)); }

		#endregion

		/// <summary>
		/// Returns true only when fbId equals one of the three listed ids. When Facebook is not
		/// logged in, fbId is null, so the result is false.
		/// </summary>
		public bool IsExcludeFromAnalyticis()
		{
			// if they're one of the 3 devs...
			if( fbId == "100000000000001" ||
				fbId == "100000000000002" ||
				fbId == "100000000000003" )
			return true ;
			else
			return false ;
		}

		#endregion

	}
}
