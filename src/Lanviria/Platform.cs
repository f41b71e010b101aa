/*
 * Fetches remote configuration from the Parse cloud function "Platform" and holds it for the rest
 * of the game: ad settings, a Facebook link reward, review prompt settings, refresh rates, store
 * id and url, and version limits. FetchFromServer starts the call, and the continuation stores
 * whichever keys the result holds. It then compares Main.baasAppVersionNumber with the server
 * versions on the main thread to choose a forced upgrade message, a suggested one, or neither.
 * Only the two non-forced outcomes set isReady and raise DataLoadedEvent, and most getters answer
 * with defaults or false until then. A failed call is handed to NetErrorSystem with a callback
 * that refetches behind a loading blocker.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Parse;

namespace Lanviria
{
	public class Platform : MonoBehaviour
	{
        private static readonly String TAG = typeof(Platform).Name;

		/// <summary>
		/// Assigned only by the instance getter, which adds this component to the Main object on
		/// first access.
		/// </summary>
		private static Platform m_Instance = null;
        /// <summary>
        /// Created once by InternalShowMessage and never cleared here, so at most one upgrade
        /// message appears per Platform.
        /// </summary>
        private GenericGuiUrlMessage m_GenericGuiUrlMessage = null;

        /// <summary>
        /// Guards against overlapping fetches. It is set when a call starts and cleared when the
        /// continuation runs or the call throws synchronously. A fetch requested while it is set is
        /// dropped without a log.
        /// </summary>
        private bool m_IsBusyFetchingPlatform = false;
        /// <summary>
        /// Stays -1 until the server sends ad_post_game_freq; every field below likewise keeps its
        /// initial value when its key is missing from the result.
        /// </summary>
        private int m_AdPostGameFrequency = -1;
        private int m_AdPostGameMinLevel = 5;
        private int m_FacebookLinkCoinRewardQuantity = -1;
        /// <summary>
        /// False while a fetch is pending and after every outcome except the two accepted version
        /// checks, so the gated getters report defaults.
        /// </summary>
        private bool m_IsReady = false;
        private int m_ReviewLaunchCount = 3;
        private float m_ReviewHoursBetweenPrompts = 48.0f;
        private String m_StoreId;
        private String m_StoreUrl;
        /// <summary>
        /// Both rates are returned by their TryGet methods whether or not a fetch has finished, so
        /// these initial values are what callers see before a result arrives.
        /// </summary>
        private double m_CommunityRefreshRate = 180000;
        private double m_LevelSpecOverridesRefreshRate = 86400000;

// PUBLIC INTERFACE //////////////////////////////////////////////////////////

        public delegate void PlatformEventHandler<T>(T args_);
        public static event PlatformEventHandler<EventArgs> DataLoadedEvent;

		/// <summary>
		/// If Main's GameObject is null, this logs and returns null, and the next access tries
		/// again.
		/// </summary>
		public static Platform instance
		{
			get
			{
				if (m_Instance == null)
				{
					GameObject mainGob_ = Main.instance.gameObject;
					if (mainGob_ != null)
					{
						m_Instance = mainGob_.AddComponent<Platform>();
					}
					else
					{
						Helpers.LogError("No 'Main' Gob found");
					}
				}

				return m_Instance;
			}
		}

        public bool isReady
        {
            get { return m_IsReady; }
        }

        /// <summary>
        /// Lets a static event with no subscribers be raised without a null check at each call
        /// site.
        /// </summary>
        protected void SafeSendEvent<T> (PlatformEventHandler<T> event_, T args_)
        {
            if (event_ != null)
            {
                event_(args_);
            }
        }

        public void FetchFromServer()
        {
            this.ParseDoFetchFromServer();
        }

        /// <summary>
        /// isRetry_ is true only from ParseRetryFetchFromServer. The IncrementRefCount it causes
        /// here is matched by a DecrementRefCount in the continuation or the catch.
        /// </summary>
        private void ParseDoFetchFromServer(bool isRetry_ = false)
        {
            if (m_IsBusyFetchingPlatform)
            {
                return;
            }

            m_IsBusyFetchingPlatform = true;
            // Cleared before the call so the getters fall back to defaults while fresh data is in
            // flight, including during a refetch.
            m_IsReady = false;

            Helpers.Log(Platform.TAG + ": Attempting ParseDoFetchFromServer...");
            // Start time for the round-trip duration written into each outcome's log line.
            DateTime startDateTime = DateTime.UtcNow;
            if (isRetry_)
            {
                LoadingBlockerSystem.instance.IncrementRefCount("Syncing...");
            }

            // Sent empty; the same dictionary later becomes NetErrorSystem's retry data, which
            // ParseRetryFetchFromServer ignores.
            Dictionary<string, object> paramsDict = new Dictionary<string, object>();

            try
            {
                // The continuation may run off the main thread, so work that touches Unity objects
                // or raises DataLoadedEvent is queued through Loom.QueueOnMainThread, while plain
                // field writes happen directly.
                ParseCloud.CallFunctionAsync<Dictionary<string, object> >("Platform", paramsDict).ContinueWith(t =>
                {
                    TimeSpan duration = DateTime.UtcNow - startDateTime;
                    double totalSeconds = duration.TotalSeconds;

                    // Cleared before the outcome is handled, so a retry queued by the failure
                    // branch can start a new fetch.
                    m_IsBusyFetchingPlatform = false;
                    if (isRetry_)
                    {
                        Loom.QueueOnMainThread(() => { LoadingBlockerSystem.instance.DecrementRefCount(); } );
                    }

                    if (t.IsFaulted || t.IsCanceled)
                    {
                        //We're faulted!  This means that accessing .Result will throw!  We must handle this situation accordingly!
                        Parse.ParseException error = null;
                        // Only the first inner exception is used; a cancelled task has none, and
                        // any other exception type leaves it null.
                        if (t.Exception != null)
                        {
                            using (IEnumerator<Exception> innerExceptions = t.Exception.InnerExceptions.GetEnumerator())
                            {
                                if (innerExceptions.MoveNext())
                                {
                                    error = innerExceptions.Current as Parse.ParseException;
                                }
                            }
                        }

                        // On failure isReady stays false, and ParseRetryFetchFromServer is
                        // registered with NetErrorSystem, which decides when the retry runs.
                        Loom.QueueOnMainThread( () =>
                        {
                            Helpers.Log(Platform.TAG + ": ParseDoFetchFromServer - took " + totalSeconds + "s.  Failed with error.Message: '" + (error != null ? error.Message : null) + "', and error.Code: " + (error != null ? error.Code.ToString() : null));

                            //Due to net error handling, we've got to go under main thread
                            NetErrorSystem.instance.AddError(ParseRetryFetchFromServer, paramsDict);
                        } );
                    }
                    else
                    {
                        Dictionary<string, object> result = t.Result;
                        // A null result is only logged: isReady stays false, no retry is queued,
                        // and the busy flag is already cleared, so FetchFromServer can try again.
                        if (result != null)
                        {
                            //Here we will have a result
                            object obj;

                            //HANDLE AD POST GAME DATA
                            if (result.TryGetValue("ad_post_game_freq", out obj))
                            {
                                // Convert accepts any numeric type here, so the value converts
                                // whether it arrives as an integer or a floating value.
                                m_AdPostGameFrequency = Convert.ToInt32(obj);
                            }
                            
                            if (result.TryGetValue("ad_post_game_min_level", out obj))
                            {
                                m_AdPostGameMinLevel = Convert.ToInt32(obj);
                            }

                            //HANDLE FB LINK COIN REWARD
                            if (result.TryGetValue("fb_link_coin_reward", out obj))
                            {
                                m_FacebookLinkCoinRewardQuantity = Convert.ToInt32(obj);
                            }

                            //HANDLE REVIEW LAUNCH COUNT
                            if (result.TryGetValue("review_launch_count", out obj))
                            {
                                m_ReviewLaunchCount = Convert.ToInt32(obj);
                            }

                            //HANDLE REVIEW HOURS BETWEEN PROMPTS
                            if (result.TryGetValue("review_hrs_btwn_prompts", out obj))
                            {
                                m_ReviewHoursBetweenPrompts = Convert.ToSingle(obj);
                            }

                            //HANDLE COMMUNITY REFRESH RATE
                            if (result.TryGetValue("comm_refresh_rate", out obj))
                            {
                                m_CommunityRefreshRate = Convert.ToInt64(obj);
                            }

                            //HANDLE LEVEL SPEC OVERRIDES REFRESH RATE
                            if (result.TryGetValue("lvl_spec_refresh_rate", out obj))
                            {
                                m_LevelSpecOverridesRefreshRate = Convert.ToInt64(obj);
                            }

                            // Missing version keys leave both at 0.0, so an app version of 0 or
                            // more takes the ready path.
                            float serverMinVersion = 0.0f;
                            if (result.TryGetValue("ver_min", out obj))
                            {
                                serverMinVersion = Convert.ToSingle(obj);
                            }

                            float serverCurrVersion = 0.0f;
                            if (result.TryGetValue("ver_curr", out obj))
                            {
                                serverCurrVersion = Convert.ToSingle(obj);
                            }
                            
                            if (result.TryGetValue("store_id", out obj))
                            {
                                m_StoreId = obj as String;
                            }

                            // A non-string value becomes null through as; InternalShowMessage uses
                            // this as the update link.
                            if (result.TryGetValue("store_url", out obj))
                            {
                                m_StoreUrl = obj as String;
                            }
							
                            Helpers.Log(Platform.TAG + ": ParseDoFetchFromServer - took " + totalSeconds + "s.  SUCCESS!  OurVersion " + Main.baasAppVersionNumber + ", serverMinVersion " + serverMinVersion + ", serverCurrVersion " + serverCurrVersion);

                            Loom.QueueOnMainThread(() =>
                            {
                                // Example: our version 1.2 with ver_curr 1.5 and ver_min 1.0
                                // suggests an upgrade and still becomes ready. With ver_min 1.3 it
                                // forces an upgrade, isReady stays false and DataLoadedEvent is
                                // not raised.
                                if (Main.baasAppVersionNumber < serverCurrVersion)
                                {
                                    if (Main.baasAppVersionNumber < serverMinVersion)
                                    {
                                        //We are below the minimum version!  Force upgrade!
                                        this.ShowForceUpgradeMessage();
                                    }
                                    else
                                    {
                                        //Current version is good, but we should suggest an upgrade!
                                        this.ShowSuggestUpgradeMessage();

                                        m_IsReady = true;
                                        this.SafeSendEvent<EventArgs>(Platform.DataLoadedEvent, EventArgs.Empty);
                                    }
                                }
                                else
                                {
                                    //Current version is good!
                                    m_IsReady = true;
                                    this.SafeSendEvent<EventArgs>(Platform.DataLoadedEvent, EventArgs.Empty);
                                }
                            } );
                        }
                        else
                        {
                            // uh oh! - shouldn't happen, but if it does, need to handle it.
                            Helpers.LogWarning(Platform.TAG + ": ParseDoFetchFromServer - took " + totalSeconds + "s.  Failed to deserialize bad data: " + t.Result);
                        }
                    }
                } );
            }
            catch (System.InvalidOperationException e)
            {
                // Reached when starting the call throws synchronously. The blocker count and busy
                // flag are restored, but no retry is registered, so the next attempt needs another
                // FetchFromServer call.
                if (isRetry_)
                {
                    LoadingBlockerSystem.instance.DecrementRefCount();
                }

                m_IsBusyFetchingPlatform = false;
                Helpers.LogWarning(Platform.TAG + ": ParseDoFetchFromServer - Failed with e.Message: " + e.Message);
            }
        }

        /// <summary>
        /// Matches the callback passed to NetErrorSystem.AddError; data_ is the empty params
        /// dictionary and goes unused.
        /// </summary>
        private void ParseRetryFetchFromServer(object data_)
        {
            //Retry!
            this.ParseDoFetchFromServer(true);
        }

        public void ShowSuggestUpgradeMessage()
        {
            Helpers.Log(Platform.TAG + ": ShowSuggestUpgradeMessage");
            this.InternalShowMessage("We've rewired Riff's circuits!  Please update at your earliest convenience.", true);
        }

        public void ShowForceUpgradeMessage()
        {
            Helpers.Log(Platform.TAG + ": ShowForceUpgradeMessage");
            this.InternalShowMessage("We've rewired Riff's circuits!  Please update now!", false);
        }

        /// <summary>
        /// Only the first call creates and triggers a message; later calls, suggest or force, do
        /// nothing. The force variant hides the cancel button.
        /// </summary>
        private void InternalShowMessage(String msg_, bool isShowCancelButton_)
        {
            if (m_GenericGuiUrlMessage == null)
            {
                m_GenericGuiUrlMessage = GenericGuiUrlMessage.Create();
                m_GenericGuiUrlMessage.Trigger(msg_, "Update Now!", m_StoreUrl, isShowCancelButton_, true);
            }
        }

        /// <summary>
        /// Reports false with both outputs at -1 until ready. Once ready, the frequency may still
        /// be -1 if the server omitted it.
        /// </summary>
        public bool TryGetAdPostGameData(out int frequency_, out int minLevel_)
        {
            frequency_ = -1;
            minLevel_ = -1;
            if (m_IsReady)
            {
                frequency_ = m_AdPostGameFrequency;
                minLevel_ = m_AdPostGameMinLevel;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Outputs 0 and false until ready. Once ready it gives the stored value, which stays -1 if
        /// fb_link_coin_reward was absent.
        /// </summary>
        public bool TryGetFacebookLinkCoinRewardQuantity(out int quantity_)
        {
            quantity_ = 0;
            if (m_IsReady)
            {
                quantity_ = m_FacebookLinkCoinRewardQuantity;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always succeeds, even before any fetch. The value is the initial one until a result
        /// carries comm_refresh_rate, and the next method treats lvl_spec_refresh_rate the same
        /// way.
        /// </summary>
        public bool TryGetCommunityRefreshRate(out double rate_)
        {
            rate_ = m_CommunityRefreshRate;
            return true;
        }

        public bool TryGetLevelSpecOverridesRefreshRate(out double rate_)
        {
            rate_ = m_LevelSpecOverridesRefreshRate;
            return true;
        }

        /// <summary>
        /// Does nothing until ready; the launch count and hours come from the server or keep their
        /// initial values.
        /// </summary>
        public void AskForReview()
        {
            if (m_IsReady)
            {
                EtceteraBinding.askForReview(m_ReviewLaunchCount, m_ReviewHoursBetweenPrompts, "Please rate Riff the Robot!", "If you love Riff, we'd be eternally grateful if you'd write a review on the App Store!", m_StoreId);
            }
        }
// END OF PUBLIC INTERFACE ///////////////////////////////////////////////////
	}
}
