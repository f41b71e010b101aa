/*
 * Keeps one in-memory profile per BaaS id, built from three sources: community data loads,
 * Facebook friend and name events, and Facebook picture downloads. Each source updates or creates
 * a cache entry and raises RefreshedProfileEvent so listeners can redraw. An entry that still
 * lacks a picture triggers a picture request, and that reply comes back through
 * HandleAcquiredFacebookProfilePictureEvent. Callers ask for profiles with RequestProfileByBaasId
 * or RequestProfileByFbId; on a cache miss these fetch all community data, so the answer arrives
 * later as an event. ProfileCacheGetFbIdsFromBaasIds listens to those events to turn a list of
 * BaaS ids into Facebook ids.
 */
using System.Collections.Generic;
using UnityEngine;


// Requires: Main, User
namespace Lanviria
{
  /// <summary>
  /// Lives on the same GameObject as Main and is reached through the static instance property,
  /// which creates it on first use.
  /// </summary>
  public class ProfileCache : MonoBehaviour
  {
    private static readonly string TAG = typeof(ProfileCache).Name;
    public delegate void ProfileCacheEventHandler<T>(T args_);
    /// <summary>
    /// Raised for complete and partial profiles alike, so a profile may arrive with a null picture
    /// or friendlyName; listeners must check the fields they need.
    /// </summary>
    public static event ProfileCacheEventHandler<EventArgsProfile> RefreshedProfileEvent;


    /// <summary>
    /// The first access adds a ProfileCache component to Main's GameObject and stores it. Later
    /// accesses return that stored component. Awake does not set m_Instance, so a ProfileCache
    /// added any other way is not the one returned here.
    /// </summary>
    public static ProfileCache instance
    {
      get
      {
        if (m_Instance == null) {
          GameObject gob_ = Main.instance.gameObject;
          if (gob_ != null) {
            m_Instance = gob_.AddComponent<ProfileCache>();
          }
          else {
            Helpers.LogError(TAG + ": No 'Main' Gob found");
          }
        }

        return m_Instance;
      }
    }


    // protect the callback
    protected void SafeSendEvent<T>(ProfileCacheEventHandler<T> event_, T args_)
    {
      // An event with no subscribers is null, and invoking it would throw. The delegate passed in
      // is a copy of the reference, so the check and the call see the same subscriber list.
      if (event_ != null) {
        event_(args_);
      }
    }
   

    /// <summary>
    /// The handlers are hooked to static events, which keep a reference to this component.
    /// OnDisable removes each one, so a disabled component stops receiving them.
    /// </summary>
    private void OnEnable()
    {
      // Subscribe to events
      User.LoggedInEvent += HandleGetMyFacebookNameEvent;
      User.LinkedWithFacebookEvent += HandleUserLinkedWithFacebookEvent;
      User.UnlinkedWithFacebookEvent += HandleUserUnlinkedWithFacebookEvent;
      User.AcquiredFriendEvent += HandleAcquiredFriendEvent;
      CommunityBaasShim.DataLoadedEvent += HandleCommunityDataLoadedEvent;
      FbGetProfilePictureNetConnection.AcquiredProfilePictureEvent += HandleAcquiredFacebookProfilePictureEvent;
      FbGetProfileNameNetConnection.AcquiredProfileNameEvent += HandleAcquiredFacebookProfileNameEvent;
    }

    private void OnDisable()
    {
      User.LoggedInEvent -= HandleGetMyFacebookNameEvent;
      User.LinkedWithFacebookEvent -= HandleUserLinkedWithFacebookEvent;
      User.UnlinkedWithFacebookEvent -= HandleUserUnlinkedWithFacebookEvent;
      User.AcquiredFriendEvent -= HandleAcquiredFriendEvent;
      CommunityBaasShim.DataLoadedEvent -= HandleCommunityDataLoadedEvent;
      FbGetProfilePictureNetConnection.AcquiredProfilePictureEvent -= HandleAcquiredFacebookProfilePictureEvent;
      FbGetProfileNameNetConnection.AcquiredProfileNameEvent -= HandleAcquiredFacebookProfileNameEvent;
    }

    /// <summary>
    /// Called on login. When the user is on Facebook, it asks for the user's own profile name, and
    /// the reply lands in HandleAcquiredFacebookProfileNameEvent. If Create returns null, nothing
    /// is sent.
    /// </summary>
    private void HandleGetMyFacebookNameEvent(EventArgsUser args_)
    {
      if (args_.user.isLoggedIntoFb) {
        FbGetProfileNameNetConnection connection_ = FbGetProfileNameNetConnection.Create(Main.instance.user.baasId, Main.instance.user.baasName, Main.instance.user.fbId);
        if (connection_ != null) {
          connection_.Send();
        }
      }
    }

    /// <summary>
    /// Acts only on the local user's entry, and only when that entry has no picture yet. If the
    /// user is not cached, nothing is requested.
    /// </summary>
    private void HandleUserLinkedWithFacebookEvent(EventArgsUser args_)
    {
      Profile profile_;
      if (m_Cache.TryGetValue(Main.instance.user.baasId, out profile_)) {
        if (profile_.picture == null) {
          FbGetProfilePictureNetConnection connection_ = FbGetProfilePictureNetConnection.Create(profile_.baasId, profile_.fbId);
          if (connection_ != null) {
            connection_.Send();
          }
        }
      }
    }

    /// <summary>
    /// Drops only the Facebook-derived fields; fbId and baasName stay, and listeners are told the
    /// profile changed.
    /// </summary>
    private void HandleUserUnlinkedWithFacebookEvent(EventArgsUser args_)
    {
      Profile profile_;
      if (m_Cache.TryGetValue(Main.instance.user.baasId, out profile_)) {
        profile_.picture = null;
        profile_.friendlyName = null;
        SafeSendEvent(RefreshedProfileEvent, new EventArgsProfile(profile_));
      }
    }

    /// <summary>
    /// The string is the BaaS id used as the cache key, because every picture request here is
    /// created with profile_.baasId. A picture for an id that is not cached is discarded.
    /// </summary>
    private void HandleAcquiredFacebookProfilePictureEvent(EventArgsStringTexture2D args_)
    {
      Profile profile_;
      if (m_Cache.TryGetValue(args_.s, out profile_)) {
        profile_.picture = args_.t;
        SafeSendEvent(RefreshedProfileEvent, new EventArgsProfile(profile_));
      }
      else {
        Helpers.LogError(TAG + ": HandleAcquiredFacebookProfilePictureEvent - we should have an entry in the cache by now!");
      }
    }

    /// <summary>
    /// Expects dict["profiles"] to map each BaaS id to a dictionary holding "baas_name" and
    /// "fb_id". A value of any other type leaves that field null because of the as casts.
    /// </summary>
    private void HandleCommunityDataLoadedEvent(EventArgsUserDict args_)
    {
      object profiles_ = null;
      if (args_.dict != null && args_.dict.TryGetValue("profiles", out profiles_)) {
        var profilesAsDicts_ = profiles_ as Dictionary<string, object>;
        if (profilesAsDicts_ != null) {
          // jump into each id:profile object
          foreach (KeyValuePair<string, object> entry_ in profilesAsDicts_) {
            Dictionary<string, object> profileAsDict_ = entry_.Value as Dictionary<string, object>;
            Profile profile_ = null;

            string baasId_ = entry_.Key;
            string baasName_ = null;
            string fbId_ = null;
            string friendlyName_ = null;
            if (profileAsDict_.TryGetValue("baas_name", out profiles_)) {
              baasName_ = profiles_ as string;
            }

            if (profileAsDict_.TryGetValue("fb_id", out profiles_)) {
              fbId_ = profiles_ as string;
            }

            // In this path the display name always comes from the BaaS name, overwriting any
            // Facebook name already stored on an existing entry.
            friendlyName_ = baasName_;

            // A known id is updated in place, and the refresh event fires even when the picture is
            // still missing. An unknown id goes through AddProfile, which rejects it unless
            // Facebook is logged in and all four fields are non-empty.
            if (m_Cache.TryGetValue(entry_.Key, out profile_)) {
              if (entry_.Key != profile_.baasId) {
                Helpers.LogWarning(TAG + ": HandleCommunityDataLoadedEvent - m_Cache's key: " + entry_.Key + " doesn't match entry's baasId: " + profile_.baasId);
              }

              profile_.baasName = baasName_;
              profile_.fbId = fbId_;
              profile_.friendlyName = friendlyName_;

              if (profile_.picture != null) {             // is profile complete?
                Helpers.Log(TAG + ": HandleCommunityDataLoadedEvent - we have a complete profile for: " + entry_.Key);
              }
              else {
                Helpers.Log(TAG + ": HandleCommunityDataLoadedEvent - is missing its picture for: " + entry_.Key);
                FbGetProfilePictureNetConnection connection_ = FbGetProfilePictureNetConnection.Create(profile_.baasId, profile_.fbId);
                if (connection_ != null) {
                  connection_.Send();
                }
              }

              SafeSendEvent(RefreshedProfileEvent, new EventArgsProfile(profile_));
            }
            else {
              Helpers.Log(TAG + ": HandleAcquiredFriendEvent - thinks id " + entry_.Key + " is a new profile");
              AddProfile(entry_.Key, baasName_, fbId_, friendlyName_);
            }
          }
        }
        else {
          Helpers.LogWarning(TAG + ": HandleCommunityDataLoadedEvent - received bad profiles data!");
        }
      }
    }

    /// <summary>
    /// Element order is 0 BaaS id, 1 BaaS name, 2 Facebook id, 3 friendly name, as the AddProfile
    /// call below passes them.
    /// </summary>
    private void HandleAcquiredFacebookProfileNameEvent(EventArgsStrings args_)
    {
      Profile profile_;
      if (m_Cache.TryGetValue(args_.s[0], out profile_)) {
        profile_.friendlyName = args_.s[3];             // Looks funny, but this is what we send down in the event to be sent to the Community Baas (can't use our Name there)
        // Listeners hear about the change now only when the picture is already present. Otherwise
        // the picture reply raises the event once the image arrives.
        if (profile_.picture != null) {
          Helpers.Log(TAG + ": HandleAcquiredFacebookProfileNameEvent - we have a complete profile");
          SafeSendEvent(RefreshedProfileEvent, new EventArgsProfile(profile_));
        }
        else {
          Helpers.Log(TAG + ": HandleAcquiredFacebookProfileNameEvent - baasId: " + args_.s[0] + " is missing its picture");
          FbGetProfilePictureNetConnection connection_ = FbGetProfilePictureNetConnection.Create(profile_.baasId, profile_.fbId);
          if (connection_ != null) {
            connection_.Send();
          }
        }
      }
      else {
        Helpers.Log(TAG + ": HandleAcquiredFacebookProfileNameEvent - thinks baasId: " + args_.s[0] + " is a new profile");
        AddProfile(args_.s[0], args_.s[1], args_.s[2], args_.s[3]);
      }
    }

    /// <summary>
    /// Uses the same element layout as the name event. Unlike that handler, it also replaces fbId
    /// before any picture request, so the request uses the friend's current Facebook id.
    /// </summary>
    private void HandleAcquiredFriendEvent(EventArgsStrings args_)
    {
      Profile profile_;
      if (m_Cache.TryGetValue(args_.s[0], out profile_)) {
        profile_.fbId = args_.s[2];
        profile_.friendlyName = args_.s[3];
        if (profile_.picture != null) {
          Helpers.Log(TAG + ": HandleAcquiredFriendEvent we have a complete profile");
          SafeSendEvent(RefreshedProfileEvent, new EventArgsProfile(profile_));
        }
        else {
          Helpers.Log(TAG + ": HandleAcquiredFriendEvent is missing its picture");
          FbGetProfilePictureNetConnection connection_ = FbGetProfilePictureNetConnection.Create(profile_.baasId, profile_.fbId);
          if (connection_ != null) {
            connection_.Send();
          }
        }
      }
      else {
        Helpers.Log(TAG + ": HandleAcquiredFriendEvent thinks id " + args_.s[0] + " is a new profile");
        AddProfile(args_.s[0], args_.s[1], args_.s[2], args_.s[3]);
      }
    }

    private void Awake()
    {
      // Given a component, Unity keeps its whole GameObject across scene loads, so the cache
      // survives scene changes.
      DontDestroyOnLoad(this);
    }

    public void AddProfile(string baasId_, string baasName_, string fbId_, string friendlyName_)
    {
      // When Facebook is logged out, this starts a login and drops the profile; nothing here
      // retries the add after login completes.
      if (!FB.IsLoggedIn) {
        Helpers.LogWarning(TAG + ": AddProfile - not logged into facebook");
        Main.instance.user.FbLogIn();
        return;
      }

      if (string.IsNullOrEmpty(baasId_)) {
        Helpers.LogWarning(TAG + ": AddProfile - baasId_ is null or empty");
        return;
      }

      if (string.IsNullOrEmpty(baasName_)) {
        Helpers.LogWarning(TAG + ": AddProfile - baasName_ is null or empty");
        return;
      }

      if (string.IsNullOrEmpty(fbId_)) {
        Helpers.LogWarning(TAG + ": AddProfile - fbId_ is null or empty");
        return;
      }

      if (string.IsNullOrEmpty(friendlyName_)) {
        Helpers.LogWarning(TAG + ": AddProfile - friendlyName_ is null or empty");
        return;
      }

      Profile profile_;
      // A duplicate id is only logged, and the existing entry is left unchanged.
      if (!m_Cache.TryGetValue(baasId_, out profile_)) {
        Helpers.Log(TAG + ": AddProfile new profile with baasId_: " + baasId_ + ", baasName: " + baasName_ + ", and fbId_: " + fbId_);

        profile_ = Profile.Create(baasId_, baasName_, fbId_, friendlyName_, null);
        m_Cache.Add(baasId_, profile_);
        // Listeners are told at once, with a null picture, and again when the requested picture
        // arrives.
        SafeSendEvent(RefreshedProfileEvent, new EventArgsProfile(profile_));

        FbGetProfilePictureNetConnection connection_ = FbGetProfilePictureNetConnection.Create(profile_.baasId, profile_.fbId);
        if (connection_ != null) {
          connection_.Send();
        }
      }
      else {
        Helpers.LogWarning(TAG + ": AddProfile - profile with baasId_: " + baasId_ + " (fyi its fbId: " + profile_.fbId + ") already exists");
      }
    }

    /// <summary>
    /// When Facebook is logged out, this returns without starting a login, unlike AddProfile and
    /// RequestProfileByFbId.
    /// </summary>
    public void RequestProfileByBaasId(string baasId_)
    {
      if (!FB.IsLoggedIn) {
        Helpers.Log(TAG + ": RequestProfileByBaasId - not logged into facebook");
        return;
      }

      if (string.IsNullOrEmpty(baasId_)) {
        Helpers.LogWarning(TAG + ": RequestProfileByBaasId - baasId_ is null or empty");
        return;
      }

      Profile profile_;
      if (m_Cache.TryGetValue(baasId_, out profile_)) {
        Helpers.Log(TAG + ": RequestProfileByBaasId - cache hit on " + baasId_);
        // Branches are checked in order. A complete profile is sent at once. A missing fbId or
        // friendlyName triggers a full community fetch, which returns through
        // HandleCommunityDataLoadedEvent. A missing picture alone triggers only a picture request.
        if (!string.IsNullOrEmpty(profile_.fbId) && !string.IsNullOrEmpty(profile_.friendlyName) && profile_.picture != null) {
          Helpers.Log(TAG + ": sending refresh profile event " + baasId_ + "'s friendlyName " + profile_.friendlyName + " and picture " + profile_.picture);
          SafeSendEvent(RefreshedProfileEvent, new EventArgsProfile(profile_));
        }
        else if (string.IsNullOrEmpty(profile_.fbId)) {
          Helpers.Log(TAG + ":...we don't have a fbId yet for " + baasId_ + ", so we'll try and go get it");
          Main.instance.user.communityBaasShim.FetchAllFromServer();
        }
        else if (string.IsNullOrEmpty(profile_.friendlyName)) {
          Helpers.Log(TAG + ":...we don't have a friendlyName yet for " + baasId_ + ", so we'll try and go get it");
          Main.instance.user.communityBaasShim.FetchAllFromServer();
        }
        else if (profile_.picture == null) {
          Helpers.Log(TAG + ":...we don't have a profile picture yet for " + baasId_ + ", so we'll try and go get it");
          FbGetProfilePictureNetConnection connection_ = FbGetProfilePictureNetConnection.Create(profile_.baasId, profile_.fbId);
          if (connection_ != null) {
            connection_.Send();
          }
        }
        else {
          Helpers.Log(TAG + ":...donno WTF is wrong!");
        }
      }
      else {
        Helpers.Log(TAG + ": RequestProfileByBaasId - cache MISS on baasId: " + baasId_ + ", so we'll go get all our friends");
        Main.instance.user.communityBaasShim.FetchAllFromServer();
      }
    }

    public void RequestProfileByFbId(string fbId_)
    {
      if (!FB.IsLoggedIn) {
        Helpers.LogWarning(TAG + ": RequestProfileByFbId - not logged into facebook");
        Main.instance.user.FbLogIn();
        return;
      }


      if (string.IsNullOrEmpty(fbId_)) {
        Helpers.LogWarning(TAG + ": RequestProfileByFbId - fbId_ is null or empty");
        return;
      }

      // Scans the values one by one and sends the first match, even if its picture or name is
      // still missing. Entries with a null fbId never match, because fbId_ is non-empty here.
      foreach (var entry_ in m_Cache.Values) {
        if (entry_.fbId == fbId_) {
          SafeSendEvent(RefreshedProfileEvent, new EventArgsProfile(entry_));
          return;
        }
      }

      Helpers.Log(TAG + ": RequestProfileByFbId - cache MISS on fbId: '" + fbId_ + "', so we'll go get all our friends");
      Main.instance.user.communityBaasShim.FetchAllFromServer();
    }

    /// <summary>
    /// The helper is not stored here. Its event subscriptions keep it reachable until it finishes.
    /// A null or empty list, or a null callback, means nothing is requested and the callback is
    /// never called.
    /// </summary>
    public void RequestFbIdsFromBaasIds(List<string> baasIds_, System.Action<List<string>> callback_)
    {
      ProfileCacheGetFbIdsFromBaasIds.Create(baasIds_, callback_);
    }


    /// <summary>
    /// Keyed by BaaS id, which is also stored in each Profile as baasId.
    /// </summary>
    private Dictionary<string, Profile> m_Cache = new Dictionary<string, Profile>();
    private static ProfileCache m_Instance;
  }


  /// <summary>
  /// Collects Facebook ids for a set of BaaS ids by watching RefreshedProfileEvent. It reports once
  /// every id has produced a valid profile, or earlier when the user finishes acquiring friends.
  /// </summary>
  public class ProfileCacheGetFbIdsFromBaasIds
  {
    private static readonly string TAG = typeof(ProfileCacheGetFbIdsFromBaasIds).Name;
    private delegate void ProfileCacheGetFbIdsFromBaasIdsDelegate(List<string> fbIds);


    public static ProfileCacheGetFbIdsFromBaasIds Create(List<string> baasIdList_, System.Action<List<string>> callback_)
    {
      ProfileCacheGetFbIdsFromBaasIds retVal_ = null;
      if (baasIdList_ == null ||
          baasIdList_.Count <= 0 ||
          callback_ == null) {
        return retVal_;
      }

      retVal_ = new ProfileCacheGetFbIdsFromBaasIds();
      retVal_.m_Callback = callback_;
      // The list is copied, because entries are removed from it as answers arrive and the caller's
      // list must stay intact.
      retVal_.m_OutstandingBaasIdList = new List<string>(baasIdList_);
      retVal_.m_QualifiedFbIdList = new List<string>(retVal_.m_OutstandingBaasIdList.Count);
      // Handlers are subscribed before any request, because RequestProfileByBaasId raises
      // RefreshedProfileEvent synchronously for complete cached profiles.
      ProfileCache.RefreshedProfileEvent += retVal_.HandleValidateProfileEvent;
      User.FinishedAcquiringFriendsEvent += retVal_.HandleFinishedAquiringFacebookFriends;

      // start the work and reap the answer(s)
      for (int i_ = retVal_.m_OutstandingBaasIdList.Count - 1; i_ >= 0; --i_) {
        // Counting down keeps the remaining indices valid when a synchronous event removes the
        // entry just requested. With ["x","y"] both cached and complete, i=1 removes "y" and i=0
        // removes "x", and the callback receives ["y","x"].
        ProfileCache.instance.RequestProfileByBaasId(retVal_.m_OutstandingBaasIdList[i_]);
      }

      return retVal_;
    }

    /// <summary>
    /// Logs only when the garbage collector reclaims the object, which can happen only after
    /// FinishUp has dropped the event references.
    /// </summary>
    ~ProfileCacheGetFbIdsFromBaasIds()
    {
      Helpers.Log(TAG + ": Destructed");
    }

    /// <summary>
    /// Refresh events for profiles outside this request are also seen here. They add nothing, but
    /// they still trigger the count check.
    /// </summary>
    private void HandleValidateProfileEvent(EventArgsProfile args_)
    {
      if (args_.profile != null && !string.IsNullOrEmpty(args_.profile.fbId) && !string.IsNullOrEmpty(args_.profile.baasId)) {
        Helpers.Log(TAG + ": HandleValidateProfileEvent called with profile.fbId: '" + args_.profile.fbId + "'");
        // FindIndex matches the first occurrence, so a BaaS id listed twice needs two refresh
        // events before both copies are removed.
        var idx_ = m_OutstandingBaasIdList.FindIndex(x => x == args_.profile.baasId);
        if (idx_ >= 0) {
          m_QualifiedFbIdList.Add(args_.profile.fbId);
          m_OutstandingBaasIdList.RemoveAt(idx_);
        }

        if (m_OutstandingBaasIdList.Count <= 0) {
          FinishUp();
        }
      }
      else {
        Helpers.LogWarning(TAG + ": HandleValidateProfileEvent called with invalid profile argument");
      }
    }

    /// <summary>
    /// Ends the wait early. The callback then gets only the fbIds collected so far, possibly an
    /// empty list.
    /// </summary>
    private void HandleFinishedAquiringFacebookFriends(EventArgsUser args_)
    {
      FinishUp();
    }

    private void FinishUp()
    {
      // Unsubscribing first means later events add nothing. It also means a second FinishUp cannot
      // follow, so the callback runs at most once.
      ProfileCache.RefreshedProfileEvent -= HandleValidateProfileEvent;
      User.FinishedAcquiringFriendsEvent -= HandleFinishedAquiringFacebookFriends;
      if (m_Callback != null) {
        m_Callback(m_QualifiedFbIdList);
      }
    }


    // private data
    private List<string> m_OutstandingBaasIdList;
    /// <summary>
    /// Fbids are stored in the order their profiles were refreshed, not in the order of the
    /// requested BaaS ids.
    /// </summary>
    private List<string> m_QualifiedFbIdList;
    private System.Action<List<string>> m_Callback;
  }
}
