/*
 * Gathers the backend ids of a set of Facebook friends and makes one cloud-function call asking
 * them for a gift. Create subscribes the new instance to profile-refresh and friend-acquisition
 * events, then requests each friend's profile. Each matching profile moves its fbId from the
 * outstanding list to a list of qualified baas ids. The call fires when every outstanding id is
 * matched or when the friends-acquired event arrives, whichever comes first. Failures go to an
 * error system or dialog with a retry callback that resends the same parameters.
 */
using UnityEngine;
using System;
using MiniJSON;
using System.Collections.Generic;
using Parse;

namespace Lanviria
{    
	public class GiftAskFacebookFriendsNetConnection
	{
        private static readonly string TAG = typeof(GiftAskFacebookFriendsNetConnection).Name;

        private string m_RewardId;
        private List<string> m_OutstandingFbIdList;
        private List<string> m_QualifiedBaasIdList;

        private bool m_IsSent;

        public GiftAskFacebookFriendsNetConnection()
        {
        }

        /// <summary>
        /// Returns null for an empty reward id or a null or empty list, so callers must check the
        /// result. The caller's list is stored by reference and shrinks as profiles match.
        /// </summary>
        public static GiftAskFacebookFriendsNetConnection Create(string rewardId_, List<string> fbIdList_)
        {
            GiftAskFacebookFriendsNetConnection instance = null;
            if (String.IsNullOrEmpty(rewardId_) || fbIdList_ == null || fbIdList_.Count <= 0)
            {
                return instance;
            }

            instance = new GiftAskFacebookFriendsNetConnection();

            instance.m_RewardId = rewardId_;
            instance.m_OutstandingFbIdList = fbIdList_;
            instance.m_QualifiedBaasIdList = new List<string>(instance.m_OutstandingFbIdList.Count);

            // Both handlers are attached before any profile request, so events raised during the
            // requests still reach this instance.
            ProfileCache.RefreshedProfileEvent += instance.HandleValidateProfileEvent;
            User.FinishedAcquiringFriendsEvent += instance.HandleFinishedAquiringFacebookFriends;

            for (int i = instance.m_OutstandingFbIdList.Count - 1; i >= 0; --i)
            {
                ProfileCache.instance.RequestProfileByFbId(instance.m_OutstandingFbIdList[i]);
            }

            return instance;
        }

        ~GiftAskFacebookFriendsNetConnection()
        {
            Helpers.Log(TAG + ": Destructed");
        }

        /// <summary>
        /// A profile whose fbId is not outstanding changes nothing. For example, with outstanding
        /// [A, B], profile B gives qualified [baasB] and outstanding [A], and profile A then
        /// empties the list and triggers the send.
        /// </summary>
        private void HandleValidateProfileEvent(EventArgsProfile args_)
        {
            if (args_.profile != null && !String.IsNullOrEmpty(args_.profile.fbId))
            {
                Helpers.Log(TAG + ": HandleValidateProfileEvent called with profile.fbId: '" + args_.profile.fbId + "'");

                for (int i = m_OutstandingFbIdList.Count - 1; i >= 0; --i)
                {
                    if (m_OutstandingFbIdList[i] == args_.profile.fbId)
                    {
                        m_QualifiedBaasIdList.Add(args_.profile.baasId);
                        m_OutstandingFbIdList.RemoveAt(i);
                        // Only the first match is removed, so a duplicated fbId needs one profile
                        // event per copy.
                        break;
                    }
                }

                if (m_OutstandingFbIdList.Count <= 0)
                {
                    ParseDoSend();
                }
            }
            else
            {
                Helpers.LogWarning(TAG + ": HandleRefreshedProfileEvent called with invalid profile argument");
            }
        }

        /// <summary>
        /// Sends with whatever ids have qualified so far, which may be an empty list if no profile
        /// has matched yet.
        /// </summary>
        private void HandleFinishedAquiringFacebookFriends(EventArgsUser args_)
        {
            ParseDoSend();
        }

        private void ParseDoSend()
        {
            var paramsDict = new Dictionary<string, object>();
            paramsDict["reward_id"] = m_RewardId;
            paramsDict["receiver_baas_ids"] = m_QualifiedBaasIdList;

            ParseDoSend(paramsDict);
        }

        private void ParseDoSend(Dictionary<string, object> paramsDict_)
        {
            // The flag makes the first trigger win; later profile or friends events cannot send
            // again.
            if (m_IsSent)
            {
                return;
            }

            m_IsSent = true;

            // Unsubscribing here stops further profile events from adding ids to the list already
            // placed in the parameters.
            ProfileCache.RefreshedProfileEvent -= HandleValidateProfileEvent;
            User.FinishedAcquiringFriendsEvent -= HandleFinishedAquiringFacebookFriends;

            Helpers.Log(TAG + ": Attempting ParseDoSend...");

            DateTime startDateTime = DateTime.UtcNow;

            try
            {
                // Results are handled in a task continuation. Logging and work that reaches the
                // error system are queued back onto the main thread through Loom.
                ParseCloud.CallFunctionAsync<Dictionary<string, object>>("AskFriendsForGifts", paramsDict_).ContinueWith(

                    t =>
                    {
                        TimeSpan duration = DateTime.UtcNow - startDateTime;
                        double totalSeconds = duration.TotalSeconds;

                        if (t.IsFaulted || t.IsCanceled)
                        {
                            // It either failed or was cancelled.
                            ParseException error = null;

                            if (t.Exception != null)
                            {
                                // Only the first inner exception is inspected. If it is not a
                                // ParseException, error stays null and the message and code are
                                // logged as "unknown".
                                foreach (Exception e in t.Exception.InnerExceptions)
                                {
                                    error = e as ParseException;
                                    break;
                                }
                            }

                            Loom.QueueOnMainThread(() =>
                                {
                                    Helpers.LogWarning(TAG + ": ParseDoSend - took " + totalSeconds + "s.  Failed with error.Message: '"
                                        + (error != null ? error.Message : "unknown") + "', and error.Code: " + (error != null ? error.Code.ToString() : "unknown"));

                                    NetErrorSystem.instance.AddError(ParseRetrySend, paramsDict_);
                                });
                        }
                        else
                        {
                            // A missing lanviria_status stays at -1 and is treated as a failure,
                            // the same as any value other than 200.
                            int lanviriaStatus = -1;

                            Dictionary<string, object> result = t.Result;

                            Helpers.Log(TAG + ": ParseDoSend - took " + totalSeconds + "s trying to ask for gift: '" + m_RewardId + "' from friends: " + MiniJSON.Json.Serialize(m_QualifiedBaasIdList));

                            object lanviriaStatusAsObj;

                            if (result.TryGetValue("lanviria_status", out lanviriaStatusAsObj))
                            {
                                // Convert.ToInt32 accepts whatever numeric type the decoded JSON
                                // produced for the status.
                                lanviriaStatus = Convert.ToInt32(lanviriaStatusAsObj);
                            }

                            if (lanviriaStatus == 200)
                            {
                                Helpers.Log(TAG + ": ParseSend - SUCCESS!");
                            }
                            else
                            {
                                // Weird error, failed user level request
                                Loom.QueueOnMainThread(() =>
                                    {
                                        Helpers.LogWarning(TAG + ": ParseDoSend - failed with lanviria_status: " + lanviriaStatus);
                                        // The same parameter dictionary is handed over so a retry
                                        // resends exactly this request.
                                        NetErrorSystem.instance.AddError(ParseRetrySend, paramsDict_, "LANVIRIA Status: " + lanviriaStatus);
                                    });
                            }
                        }
                    }
                );
 
            }
            catch (InvalidOperationException e)
            {
                // This path covers exceptions thrown while starting the call, before any task
                // exists. They are shown in a GUI error dialog with a cancel button rather than
                // queued in the error system.
                Helpers.LogWarning(TAG + ": ParseDoSend - Failed with e.Message: " + e.Message);

                GenericGuiErrorMessage.Create().Trigger(Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetrySend, paramsDict_, GenericGuiErrorMessage.Style.CancelButton);
            }
        }

        /// <summary>
        /// Retry callback for both error paths. It clears the sent flag first, because ParseDoSend
        /// would otherwise return immediately. Data that is not a dictionary arrives as null
        /// parameters.
        /// </summary>
        private void ParseRetrySend(object data_)
        {
            m_IsSent = false;

            ParseDoSend(data_ as Dictionary<string, object>);
        }
	}
}
