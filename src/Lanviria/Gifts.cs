/*
 * Holds one user's gift data from the backend and sends redeem requests. Create attaches the
 * component to the user's game object and records the owner. While enabled, it clears the ready
 * flags when a fetch starts. When the owner's data arrives, it unpacks the redeemable list, the
 * requested list and the special redeem history from JSON strings, marks both lists ready and
 * raises AllGiftsLoadedEvent. Redeeming calls a Parse cloud function under a loading blocker,
 * queuing results through Loom: success hands the response to the user's shim and raises an event,
 * and failures go to the error system with a retry.
 */
#region Header
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
#endregion

namespace Lanviria {
    public class Gifts : MonoBehaviour {
        private static readonly string TAG = typeof(Gifts).Name;

        public delegate void GiftsEventHandler<T>(T args_);

        /// <summary>
        /// Static and shared by all instances; the args carry the user so listeners can filter.
        /// </summary>
        public static event GiftsEventHandler<EventArgsUser> AllGiftsLoadedEvent;
        public static event GiftsEventHandler<EventArgsUser> RedeemedGiftsAndRequestsFulfilledEvent;

        /// <summary>
        /// Set only by Create; handlers compare against it to ignore data for other users.
        /// </summary>
        private User m_OwnerUser;

        private bool m_IsRedeemableListReady = false;
        private bool m_IsRequestedListReady = false;

        private List<Dictionary<string, object>> m_RedeemableList;
        /// <summary>
        /// Maps a product id to the ids recorded for it, which are held as strings.
        /// </summary>
        private Dictionary<string, List<string>> m_RedeemedSpecialHistoryDict;
        private List<Dictionary<string, object>> m_RequestedList;
        /// <summary>
        /// Only stored and exposed here; nothing in this class reads it.
        /// </summary>
        private bool m_HasAutoShown = false;



        #region Properties
        public bool isRedeemableListReady { get { return m_IsRedeemableListReady; } }
        public bool isRequestListReady { get { return m_IsRequestedListReady; } }
        public bool hasAutoShown { get { return m_HasAutoShown; } set { m_HasAutoShown = value; } }
        #endregion Properties





        #region Available Events
        protected void SafeSendEvent<T>(GiftsEventHandler<T> event_, T args_) {
            if (event_ != null) {
                event_(args_);
            }
        }
        #endregion Available Events





        #region Monobehaviour's Interface
        /// <summary>
        /// Subscribing on enable and unsubscribing on disable keeps a disabled component from
        /// receiving backend events.
        /// </summary>
        void OnEnable() {
            UserBaasShim.FetchingAllDataFromServerEvent += HandleBaasInvalidateDataEvent;
            UserBaasShim.DataLoadedEvent += HandleBaasDataLoadedEvent;
        }

        void OnDisable() {
            UserBaasShim.FetchingAllDataFromServerEvent -= HandleBaasInvalidateDataEvent;
            UserBaasShim.DataLoadedEvent -= HandleBaasDataLoadedEvent;
        }
        #endregion Monobehaviour's Interface





        #region Baas Event Handler(s)
        /// <summary>
        /// A new fetch for the owner marks both lists stale until HandleBaasDataLoadedEvent sets
        /// them ready again.
        /// </summary>
        protected void HandleBaasInvalidateDataEvent(EventArgsUser args_) {
            if (args_.user == m_OwnerUser) {
                m_IsRedeemableListReady = false;
                m_IsRequestedListReady = false;
            }
        }

        /// <summary>
        /// Each key replaces its field only when present. Both lists are then marked ready and the
        /// event fires whenever the dict is non-null, even if it has no gift keys.
        /// </summary>
        private void HandleBaasDataLoadedEvent(EventArgsUserDict args_) {
            if (args_.user == m_OwnerUser) {
                object jsonValue = null;
                if (args_.dict != null) {
                    if (args_.dict.TryGetValue("gifts_redeemable", out jsonValue)) {
                        // The out argument is overwritten even on failure, so an empty string
                        // under this key leaves the list null.
                        if (UnpackJsonifiedListOfDictionaries(jsonValue as string, out m_RedeemableList)) {
                            Helpers.Log(TAG + ": HandleBaasDataLoadedEvent - is about replace RedeemableList with server's version");
                        }
                    }

                    if (args_.dict.TryGetValue("gifts_redeemed_special_history", out jsonValue)) {
                        // Expects a JSON object here; null JSON leaves the existing history
                        // untouched.
                        var dict = (Dictionary<string, object>)Json.Deserialize(jsonValue as string);
                        if (dict != null) {
                            Helpers.Log(TAG + ": HandleBaasDataLoadedEvent - is about replace RedeemedHistoryDict with server's version");
                            RedeemedSpecialHistoryFromDictionary(dict);
                        }
                    }

                    if (args_.dict.TryGetValue("gifts_requested", out jsonValue)) {
                        if (UnpackJsonifiedListOfDictionaries(jsonValue as string, out m_RequestedList)) {
                            Helpers.Log(TAG + ": HandleBaasDataLoadedEvent - is about replace RequestedList with server's version");
                        }
                    }

                    m_IsRedeemableListReady = true;
                    m_IsRequestedListReady = true;
                    SafeSendEvent(AllGiftsLoadedEvent, new EventArgsUser(m_OwnerUser));
                }
            }
        }
        #endregion Baas Event Handler(s)





        #region Statics
        public static Gifts Create(User ownerUser_) {
            Gifts component = ownerUser_.gameObject.AddComponent<Gifts>();
            component.m_OwnerUser = ownerUser_;
            return component;
        }
        #endregion Statics




        #region Monobehaviour's Members
        private void Start() {
            // no-op
        }

        /// <summary>
        /// Refills the existing dictionary in place. Every value must be a JSON array, and each
        /// element is turned into its string form.
        /// </summary>
        private void RedeemedSpecialHistoryFromDictionary(Dictionary<string, object> dict_) {
            if (dict_ == null) {
                return;
            }

            if (m_RedeemedSpecialHistoryDict == null) {
                m_RedeemedSpecialHistoryDict = new Dictionary<string, List<string>>(dict_.Count);
            } else {
                m_RedeemedSpecialHistoryDict.Clear();
            }

            foreach (var kvp in dict_) {
                var listObj = kvp.Value as List<object>;
                var listObjConverted = listObj.ConvertAll<string>(obj => {
                    return obj.ToString();
                });
                m_RedeemedSpecialHistoryDict[kvp.Key] = listObjConverted;
            }
        }

        /// <summary>
        /// Only starts the net connection; this class handles no result from it.
        /// </summary>
        public void AskFacebookFriends(string rewardId_, List<string> fbIdList_) {
            ParseAskFacebookFriends(rewardId_, fbIdList_);
        }

        public void RedeemGiftsAndFulfillRequests(
            List<Dictionary<string, object>> giftsToRedeem_,
            List<Dictionary<string, object>> requestsToFulfill
        ) {
            ParseRedeemGiftsAndFulfillRequests(giftsToRedeem_, requestsToFulfill);
        }
        #endregion Monobehaviour's Members





        #region Baas-related Methods
        private void ParseAskFacebookFriends(string rewardId_, List<string> fbIdList_) {
            GiftAskFacebookFriendsNetConnection.Create(rewardId_, fbIdList_);
        }

        private void ParseRedeemGiftsAndFulfillRequests(
            List<Dictionary<string, object>> giftsToRedeem_,
            List<Dictionary<string, object>> requestsToFulfill_
        ) {
            // A null list in either argument ends the call before any blocker or request.
            if (giftsToRedeem_ == null || requestsToFulfill_ == null) {
                return;
            }

            var paramsDict = new Dictionary<string, object>();
            paramsDict["gifts_to_redeem"] = giftsToRedeem_;
            paramsDict["requests_to_fulfill"] = requestsToFulfill_;

            ParseRedeemGiftsAndFulfillRequests(paramsDict);
        }
        /// <summary>
        /// Also the retry entry point, called again with the same parameter dictionary.
        /// </summary>
        private void ParseRedeemGiftsAndFulfillRequests(Dictionary<string, object> paramsDict_) {
            Helpers.Log(TAG + ": Attempting ParseRedeemGiftsAndFulfillRequests...");

            // Each call adds one blocker reference, and each outcome removes it once: queued in
            // the continuation, or directly in the catch.
            LoadingBlockerSystem.instance.IncrementRefCount("Syncing...");

            var startDateTime = DateTime.UtcNow;
            try {
                // Only an InvalidOperationException thrown while starting the call is caught
                // below; later failures arrive through the task.
                Parse.ParseCloud.CallFunctionAsync<Dictionary<string, object>>("RedeemGiftsAndFulfillRequests", paramsDict_)
                .ContinueWith(t => {
                    double totalSeconds = (DateTime.UtcNow - startDateTime).TotalSeconds;
                    // Queued before the result is examined, so the blocker lifts on success and
                    // failure alike.
                    Loom.QueueOnMainThread(() => { LoadingBlockerSystem.instance.DecrementRefCount(); });

                    if (t.IsFaulted || t.IsCanceled) {
                        Parse.ParseException error = null;
                        if (t.Exception != null) {
                            foreach (var e in t.Exception.InnerExceptions) {
                                // Keeps only the first inner exception; another kind leaves it
                                // null.
                                error = e as Parse.ParseException; // Scope it outside of this loop
                                break;
                            }
                        }
                        Loom.QueueOnMainThread(() => {
                            Helpers.Log(TAG + ": ParseRedeemGiftsAndFulfillRequests - took " + totalSeconds + "s.  Failed with error.Message: '" + (error != null ? error.Message : null) + "', and error.Code: " + (error != null ? error.Code.ToString() : null) );
                            NetErrorSystem.instance.AddError(ParseRetryRedeemGiftsAndFulfillRequests, paramsDict_);
                        });
                    } else {
                        var responseDict = t.Result;
                        Helpers.Log(TAG + ": ParseRedeemGiftsAndFulfillRequests - took " + totalSeconds + "s trying to redeem:\n" + Json.Serialize(paramsDict_["gifts_to_redeem"]) + "\n and fulfill:\n " + Json.Serialize(paramsDict_["requests_to_fulfill"]) + "\n responseDict: " + Json.Serialize(responseDict));

                        //[1] Validate the data
                        object lanviriaStatusObj;
                        // Stays -1 when the response has no status key, which counts as a failure.
                        int lanviriaStatus = -1;

                        if (responseDict.TryGetValue("lanviria_status", out lanviriaStatusObj)) {
                            // Convert.ToInt32 accepts the boxed numeric types a JSON decoder may
                            // produce.
                            lanviriaStatus = Convert.ToInt32(lanviriaStatusObj);
                        }

                        //[2] Populate baas container on main thread
                        if (lanviriaStatus == 200) {
                            Loom.QueueOnMainThread(() => {
                                Helpers.Log(TAG + ": ParseRedeemGiftsAndFulfillRequests - SUCCESS!");
                                m_OwnerUser.userBaasShim.DistributeResponseData(responseDict);
                                SafeSendEvent(RedeemedGiftsAndRequestsFulfilledEvent, new EventArgsUser(m_OwnerUser));
                            });
                        } else {
                            Loom.QueueOnMainThread(() => {
                                Helpers.Log(TAG + ": ParseRedeemGiftsAndFulfillRequests - took " + totalSeconds + "s.  Failed with lanviria_status: " + lanviriaStatus);
                                NetErrorSystem.instance.AddError(ParseRetryRedeemGiftsAndFulfillRequests, paramsDict_, "LANVIRIA Status: " + lanviriaStatus);
                            });
                        }
                    }
                });
            } catch (InvalidOperationException e) {
                LoadingBlockerSystem.instance.DecrementRefCount();
                Helpers.Log(TAG + ": ParseRedeemGiftsAndFulfillRequests - Failed with e.Message: " + e.Message);
                // The error dialog offers a retry with the same parameters as well as a cancel
                // button.
                GenericGuiErrorMessage.Create().Trigger(Lanviria.Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetryRedeemGiftsAndFulfillRequests, paramsDict_, GenericGuiErrorMessage.Style.CancelButton);
            }
        }

        private void ParseRetryRedeemGiftsAndFulfillRequests(object data_) {
            ParseRedeemGiftsAndFulfillRequests(data_ as Dictionary<string, object>);
        }

        /// <summary>
        /// Returns false with a null list for null or empty input, or JSON that deserializes to
        /// null.
        /// </summary>
        private bool UnpackJsonifiedListOfDictionaries(string jsonifiedData_, out List<Dictionary<string, object>> list_) {
            list_ = null;
            if (string.IsNullOrEmpty(jsonifiedData_)) {
                return false;
            }

            var resultList = (List<object>)Json.Deserialize(jsonifiedData_);
            if (resultList == null) {
                return false;
            }

            list_ = new List<Dictionary<string, object>>(resultList.Count);
            // The typed loop variable casts each element, so every element must be a JSON object.
            foreach (Dictionary<string, object> objDict in resultList) {
                list_.Add(objDict);
            }

            return true;
        }
        #endregion Baas-related Methods




        #region Local Methods
        /// <summary>
        /// Also returns false when the list is ready but null, for example when no redeemable key
        /// was received.
        /// </summary>
        public bool TryGetRedeemableList(out List<Dictionary<string, object>> list_) {
            if (m_IsRedeemableListReady) {
                list_ = m_RedeemableList;
            } else {
                list_ = null;
            }
            return (list_ != null);
        }

        public bool TryGetRequestedList(out List<Dictionary<string, object>> list_) {
            if (m_IsRequestedListReady) {
                list_ = m_RequestedList;
            } else {
                list_ = null;
            }
            return (list_ != null);
        }

        /// <summary>
        /// Sums both list counts; 3 redeemable and 2 requested give 5. Ready but null lists give
        /// true with 0.
        /// </summary>
        public bool TryGetTotalQuantity(out int quantity_) {
            quantity_ = 0;
            if (m_IsRedeemableListReady && m_IsRequestedListReady) {
                if (m_RedeemableList != null) {
                    quantity_ += m_RedeemableList.Count;
                }
                if (m_RequestedList != null) {
                    quantity_ += m_RequestedList.Count;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when no history has loaded or the product id has no entry.
        /// </summary>
        public bool TryGetRedeemedSpecialHistoryBaasIds(string productId_, out List<string> baasIds_) {
            baasIds_ = null;
            if (m_RedeemedSpecialHistoryDict != null && m_RedeemedSpecialHistoryDict.TryGetValue(productId_, out baasIds_)) {
                return true;
            }
            return false;
        }
        #endregion Local Methods

    }
}
