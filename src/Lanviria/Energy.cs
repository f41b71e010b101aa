/*
 * Tracks one user's energy regeneration timer and asks the server to regenerate energy when the
 * timer runs out; the energy count itself lives in the owner's inventory under "energy". Create
 * attaches the component to the user's GameObject and sets the owner, and the enable and disable
 * hooks pair the subscriptions to data and purchase events. A server fetch clears the ready flag,
 * and a data load parses the "energy" JSON into start time, duration and max, then marks the data
 * ready. Update polls every frame and, once the timer has expired, calls the "AttemptRegenEnergy"
 * cloud function. The results come back on the main thread through Loom: success hands the
 * response to the owner's data distribution, and failure queues a retry.
 */
namespace Lanviria
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using Parse;

    public class Energy : MonoBehaviour
    {
        /// <summary>
        /// Prefix for every log message from this class.
        /// </summary>
        private static readonly string TAG = typeof(Energy).Name;

        public delegate void EnergyEventHandler<T>(T args_);

        /// <summary>
        /// Loaded is raised after server data has replaced the timer fields; expend-requested is
        /// raised before one unit is removed.
        /// </summary>
        public static event EnergyEventHandler<EventArgsUser> EnergyLoadedEvent;
        public static event EnergyEventHandler<EventArgsUser> EnergyExpendRequestedEvent;

        /// <summary>
        /// Invokes the event only when it has subscribers, because invoking a null delegate would
        /// throw.
        /// </summary>
        protected void SafeSendEvent<T>(EnergyEventHandler<T> event_, T args_)
        {
            if (event_ != null)
            {
                event_(args_);
            }
        }

        /// <summary>
        /// Set only by Create; every handler compares the event's user against it, so events for
        /// other users are ignored.
        /// </summary>
        private User m_OwnerUser;
        /// <summary>
        /// False from Start and after a server refetch begins, true after server data loads; it
        /// gates Update, ExpendEnergy, TryGetQuantity and TryGetRegeneratingTimeSpanRemaining.
        /// </summary>
        private bool m_IsEnergyReady;
        /// <summary>
        /// Stored in UTC; DateTime.MinValue means no regeneration is running, and every timer check
        /// then does nothing.
        /// </summary>
        private DateTime m_StartRegenDateTime;
        /// <summary>
        /// In milliseconds; it is added to the start time with AddMilliseconds.
        /// </summary>
        private double m_RegenDuration;
        /// <summary>
        /// Quantity at or above which a purchase stops the timer.
        /// </summary>
        private int m_MaxRegenQuantity;

        public bool isEnergyReady { get { return m_IsEnergyReady; } }

        public DateTime startRegenDateTime { get { return m_StartRegenDateTime; } set { m_StartRegenDateTime = value; } }

        public double regenDuration { get { return m_RegenDuration; } }

        /// <summary>
        /// Set at the start of each regen request and cleared only on success or on a fresh data
        /// load. While it stays true, even after a failure waiting on retry, Update sends no
        /// further requests.
        /// </summary>
        protected bool m_IsBusyAttemptingEnergyRegen;

        protected virtual void OnEnable()
        {
            UserBaasShim.FetchingAllDataFromServerEvent += HandleBaasInvalidateDataEvent;
            UserBaasShim.DataLoadedEvent += HandleBaasDataLoadedEvent;
            Inventory.VirtualProductPurchasedEvent += HandleInventoryVirtualProductPurchasedEvent;
        }

        protected virtual void OnDisable()
        {
            UserBaasShim.FetchingAllDataFromServerEvent -= HandleBaasInvalidateDataEvent;
            UserBaasShim.DataLoadedEvent -= HandleBaasDataLoadedEvent;
            Inventory.VirtualProductPurchasedEvent -= HandleInventoryVirtualProductPurchasedEvent;
        }

        /// <summary>
        /// A full refetch for the owner marks the energy data stale until the next data-loaded
        /// event.
        /// </summary>
        protected void HandleBaasInvalidateDataEvent(EventArgsUser args_)
        {
            if (args_.user == m_OwnerUser)
            {
                m_IsEnergyReady = false;
            }
        }

        private void HandleBaasDataLoadedEvent(EventArgsUserDict args_)
        {
            if (args_.user == m_OwnerUser)
            {
                object energyObject = null;
                // The "energy" entry must be a JSON string encoding an object; a missing key
                // leaves the state untouched.
                if (args_.dict != null && args_.dict.TryGetValue("energy", out energyObject))
                {
                    Dictionary<string, object> energyDictionary =
                        (Dictionary<string, object>)MiniJSON.Json.Deserialize(energyObject as string);
                    if (energyDictionary != null)
                    {
                        Helpers.Log(TAG + ": HandleBaasDataLoadedEvent - is about replace Energy with server's version");
                        // State is filled first, then flagged ready and unbusy, and only then
                        // announced, so listeners see the loaded values.
                        FromDictionary(energyDictionary);
                        m_IsEnergyReady = true;
                        m_IsBusyAttemptingEnergyRegen = false;
                        SafeSendEvent(EnergyLoadedEvent, new EventArgsUser(m_OwnerUser));
                    }
                    else
                    {
                        Helpers.LogWarning(TAG + ": HandleBaasDataLoadedEvent - received bad data!");
                    }
                }
            }
        }

        /// <summary>
        /// Reaching the cap stops regeneration; for example, with max 5, a purchase that leaves 5
        /// or 7 energy sets the start to MinValue. When the data is not ready, TryGetQuantity fails
        /// and nothing changes.
        /// </summary>
        private void HandleInventoryVirtualProductPurchasedEvent(EventArgsUser args_)
        {
            int quantity;
            if (TryGetQuantity(out quantity))
            {
                if (quantity >= m_MaxRegenQuantity)
                {
                    m_StartRegenDateTime = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// AddComponent runs before the owner is set, so Unity's Start runs later and resets the
        /// ready flag.
        /// </summary>
        public static Energy Create(User ownerUser_)
        {
            Energy result = ownerUser_.gameObject.AddComponent<Energy>();
            result.m_OwnerUser = ownerUser_;
            return result;
        }

        /// <summary>
        /// A request goes out only when the data is ready, no request is pending, Main's user is
        /// fully logged in, Main's state is not Game, and a timer is running. For example, start
        /// 12:00:00 UTC with duration 300000 ms gives 12:05:00, and the first frame at or after
        /// that time sends the request.
        /// </summary>
        void Update()
        {
            if (m_IsEnergyReady && !m_IsBusyAttemptingEnergyRegen)
            {
                if (Main.instance.user.isFullyLoggedIn)
                {
                    if (Main.instance.state != Main.State.Game)
                    {
                        if (m_StartRegenDateTime > DateTime.MinValue)
                        {
                            DateTime regenDoneDateTime = m_StartRegenDateTime.AddMilliseconds(m_RegenDuration);
                            TimeSpan timeRemaining = regenDoneDateTime - DateTime.UtcNow;
                            if (timeRemaining <= TimeSpan.Zero)
                            {
                                /// Regen time is done.  Let's try to update the server!
                                ParseDoRegenEnergy();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only changes the inventory; the timer is left as it is.
        /// </summary>
        public void AddEnergy(int quantity_)
        {
            m_OwnerUser.inventory.AddInventoryItem("energy", quantity_);
        }

        private void ParseDoRegenEnergy(bool isRetry_ = false)
        {
            // Set before anything else so Update cannot start a second request on the next frame.
            m_IsBusyAttemptingEnergyRegen = true;

            Helpers.Log(TAG + ": Attempting ParseDoRegenEnergy...");
            
            var parameters = new Dictionary<string, object>
            {
            };

            // Only retries show the blocker; each increment is matched by one decrement, either in
            // the continuation or in the catch below.
            if (isRetry_)
            {
                LoadingBlockerSystem.instance.IncrementRefCount("Syncing...");
            }

            DateTime startDateTime = DateTime.UtcNow;
            try
            {
                // The continuation may run off the main thread, so every state change, log and UI
                // call inside it is queued with Loom.QueueOnMainThread.
                ParseCloud.CallFunctionAsync<Dictionary<string, object>>("AttemptRegenEnergy", parameters).ContinueWith(t =>
                {
                    // Elapsed wall time from send to completion, used only in logs.
                    double totalSeconds = (DateTime.UtcNow - startDateTime).TotalSeconds;

                    // This will be executed after the save attempt is completed to allow the loading blocker to go away.
                    if (isRetry_)
                    {
                        Loom.QueueOnMainThread(() =>
                        {
                            LoadingBlockerSystem.instance.DecrementRefCount();
                        });
                    }

                    if (t.IsFaulted || t.IsCanceled)
                    {
                        ParseException error = null;
                        if (t.Exception != null)
                        {
                            // Takes the first inner exception only; if it is not a ParseException,
                            // error stays null and the log shows null for message and code.
                            foreach (Exception e in t.Exception.InnerExceptions)
                            {
                                error = e as ParseException;
                                break;
                            }
                        }

                        Loom.QueueOnMainThread(() =>
                        {
                            Helpers.Log(TAG + ": ParseDoRegenEnergy - took " + totalSeconds + "s.  Failed with error.Message: '" + (error != null ? error.Message : null) + "', and error.Code: " + (error != null ? error.Code.ToString() : null));
                            // Registers ParseRetryRegenEnergy as the retry action; the busy flag
                            // stays set, so Update waits for the retry.
                            NetErrorSystem.instance.AddError(ParseRetryRegenEnergy, null);
                        });
                    }
                    else
                    {
                        Dictionary<string, object> responseDict = t.Result;
                        // A missing "lanviria_status" leaves -1, which is below 400 and therefore
                        // counts as success.
                        object lanviriaStatusObject = -1;
                        int lanviriaStatus = -1;
                        if (responseDict.TryGetValue("lanviria_status", out lanviriaStatusObject))
                        {
                            // Convert.ToInt32 accepts the boxed long or double that JSON decoding
                            // produces.
                            lanviriaStatus = Convert.ToInt32(lanviriaStatusObject);
                        }

                        // For example, 200 counts as success and 403 or 500 as failure.
                        if (lanviriaStatus < 400)
                        {
                            Loom.QueueOnMainThread(() =>
                            {
                                m_IsBusyAttemptingEnergyRegen = false;
                                Helpers.Log(TAG + ": ParseDoRegenEnergy - took " + totalSeconds + "s.  SUCCESS!");
                                // The server response is handed to the owner's shim, which passes
                                // it on through its own data handling.
                                m_OwnerUser.userBaasShim.DistributeResponseData(responseDict);
                            });
                        }
                        else
                        {
                            Loom.QueueOnMainThread(() =>
                            {
                                Helpers.LogWarning(TAG + ": ParseDoRegenEnergy - took " + totalSeconds + "s.  Failed with lanviria_status: " + lanviriaStatus);
                                NetErrorSystem.instance.AddError(ParseRetryRegenEnergy, null, "LANVIRIA Status: " + lanviriaStatus);
                            });
                        }
                    }
                });
            }
            catch (InvalidOperationException e)
            {
                // The call threw before any continuation was attached, so the blocker is released
                // here instead, and an error dialog offers a retry.
                if (isRetry_)
                {
                    LoadingBlockerSystem.instance.DecrementRefCount();
                }
                Helpers.LogWarning(TAG + ": ParseDoRegenEnergy - Failed with e.Message: " + e.Message);
                GenericGuiErrorMessage.Create().Trigger(Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetryRegenEnergy, null, GenericGuiErrorMessage.Style.CancelButton);
            }
        }

        void ParseRetryRegenEnergy(object data_)
        {
            // The callback argument is ignored; every retry goes through the blocker path.
            ParseDoRegenEnergy(true);
        }

        //dict (MiniJSON as C# objects, so Dictionary<string, object> & List<object>)
        /// <summary>
        /// Initialize variables using any data passed in.
        /// </summary>
        /// <returns><c>true</c>, if sync dictionary was changed, <c>false</c> otherwise.</returns>
        private bool FromDictionary(IDictionary<string, object> dict_)
        {
            // Returns true for any non-null dictionary, even when keys are missing; each missing
            // key is logged and leaves its field at its previous value.
            bool result = false;

            if (dict_ != null)
            {
                object valueObject;

                if (dict_.TryGetValue("started_at", out valueObject))
                {
                    DateTime newTime = DateTime.MinValue;
                    var longTimeString = valueObject as string;
                    // A non-string, empty or unparsable value leaves MinValue, which stops the
                    // timer. A parsed time is converted to UTC; an unspecified kind is treated as
                    // local time.
                    if (!String.IsNullOrEmpty(longTimeString) &&
                        DateTime.TryParse((string)valueObject, out newTime))
                    {
                        newTime = newTime.ToUniversalTime();
                    }

                    m_StartRegenDateTime = newTime;
                }
                else
                {
                    Helpers.LogError(TAG + ": FromDictionary couldn't find 'started_at' in the dictionary");
                }

                if (dict_.TryGetValue("dur", out valueObject))
                {
                    // Read as a whole number, then stored as double milliseconds.
                    m_RegenDuration = Convert.ToInt64(valueObject);
                }
                else
                {
                    Helpers.LogError(TAG + ": FromDictionary couldn't find 'dur' in the dictionary");
                }

                if (dict_.TryGetValue("max", out valueObject))
                {
                    m_MaxRegenQuantity = Convert.ToInt32(valueObject);
                }
                else
                {
                    Helpers.LogError(TAG + ": FromDictionary couldn't find 'max' in the dictionary");
                }

                result = true;
            }

            return result;
        }

        public void ExpendEnergy()
        {
            if (m_IsEnergyReady)
            {
                // Raised before the inventory changes, then the server sync follows the local
                // removal of one unit.
                SafeSendEvent(EnergyExpendRequestedEvent, new EventArgsUser(m_OwnerUser));
                m_OwnerUser.inventory.RemoveInventoryItem("energy", 1);

                m_OwnerUser.userBaasShim.SyncWithServer();
            }
        }

        public bool TryGetQuantity(out int quantity_)
        {
            // Returns false with 0 when the data is not ready or the inventory has no "energy"
            // entry.
            bool result;

            if (m_IsEnergyReady)
            {
                int inventoryQuantity;
                result = m_OwnerUser.inventory.TryGetInventoryItemQuantity("energy", out inventoryQuantity);

                if (result)
                {
                    quantity_ = inventoryQuantity;
                    return true;
                }
            }

            quantity_ = 0;
            return false;
        }

        public bool TryGetRegeneratingTimeSpanRemaining(out TimeSpan timeSpanRemaining_)
        {
            if (m_IsEnergyReady)
            {
                if (m_StartRegenDateTime > DateTime.MinValue)
                {
                    DateTime regenDoneDateTime = m_StartRegenDateTime.AddMilliseconds(m_RegenDuration);
                    timeSpanRemaining_ = regenDoneDateTime - DateTime.UtcNow;
                    // For example, done at 12:05 with the current time 12:06 gives zero instead of
                    // minus one minute; the method still returns true.
                    if (timeSpanRemaining_ < TimeSpan.Zero)
                    {
                        // Just in case
                        timeSpanRemaining_ = TimeSpan.Zero;
                    }
                    return true;
                }
            }
            timeSpanRemaining_ = TimeSpan.Zero;
            return false;
        }

        void Start()
        {
            // Keeps the component unready until server data arrives through the data-loaded event.
            m_IsEnergyReady = false;
        }
    }
}
