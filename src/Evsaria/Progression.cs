using Lanviria;

using MiniJSON;

using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

namespace Evsaria
{
	public class Progression : MonoBehaviour
	{
		// ===========================================================================
		// Public Types
		// ===========================================================================

		/// Delegate for Progression Events.
		public delegate void ProgressionEventHandler<T>(T args_);

		// ===========================================================================
		// Public Events
		// ===========================================================================

		// LANVIRIA local events - invoked by LANVIRIA API, intercepted by Game code.

		/// Invoked when local progression data has been loaded.
		public static event ProgressionEventHandler<EventArgsUserBoolString> LocalProgressionLoadedEvent;

		/// Invoked when local progression data has been saved.
		public static event ProgressionEventHandler<EventArgsUserBoolString> LocalProgressionSavedEvent;

		/// Invoked when server progression data has been loaded.
		public static event ProgressionEventHandler<EventArgsUserBoolString> ServerProgressionLoadedEvent;

		/// Invoked when server progression data has been saved.
		public static event ProgressionEventHandler<EventArgsUserBoolString> ServerProgressionSavedEvent;

		// LANVIRIA World events - invoked by LANVIRIA API, intercepted by World

		/// Invoked when we detect we've made forward progress.
		public static event ProgressionEventHandler<EventArgsUser> MadeForwardProgressEvent;

		/// Invoked when we detect we've unlocked a new bonus.
		public static event ProgressionEventHandler<EventArgsUser> UnlockedNewBonusEvent;

		// ===========================================================================
		// Private Fields
		// ===========================================================================

		private static readonly string TAG = typeof(Progression).Name;

		/// The user that owns this progression.
		private User m_OwnerUser;

		/// Keeps the instances of the levels and gates that have been completed by this user.
		private List<ProgressionJourneyEntry> m_JourneyLevelAndGateEntries = new List<ProgressionJourneyEntry>();

		/// Keeps the instances of the bonus rooms that have been completed by this user.
		private List<ProgressionJourneyEntry> m_JourneyBonusEntries = new List<ProgressionJourneyEntry>();

		private ProgressionJourneyEntry m_LastLevelOrGateEntry;

		/// Dictionary that holds progression deltas that haven't been sent to server yet.
		/// It'll get requested by Lanviria.
		private Dictionary<string, object> m_ProgressionUnsavedDeltasDict = new Dictionary<string, object>();

		/// Whether or not we ever connected to Facebook.
		private bool m_HasEverConnectedToFacebook;

		/// Lifetime number of Pins we have collected.
		private uint m_LifetimeNumPinsCollected;

		/// Lifetime number of Stars earned.
		private uint m_LifetimeNumStarsEarned;

		/// Whether we are local (disk) ready.
		private bool m_IsLocalReady;

		/// Whether we are server ready.
		private bool m_IsServerReady;

		/// Has world forward progress flag has been set?
		/// We use this to detect forward progress since world only exists in game scene.
		private bool m_HasMadeForwardProgress;

		private bool m_HasExplainedThrusterMeter;
		private bool m_HasExplainedScoring;
		private bool m_HasExplainedMultiplierTimedOut;
		private bool m_HasExplainedMultiplierSuspended;

		// ===========================================================================
		// Public Properties
		// ===========================================================================

		public bool isLocalReady
		{
			get { return m_IsLocalReady; }
		}

		public bool isServerReady
		{
			get { return m_IsServerReady; }
		}

		public bool hasEverConnectedToFacebook
		{
			get { return m_HasEverConnectedToFacebook; }
		}

		public uint lifetimeNumPinsCollected
		{
			get { return m_LifetimeNumPinsCollected; }
		}

		public uint lifetimeNumStarsEarned
		{
			get { return m_LifetimeNumStarsEarned; }
		}

		public bool hasMadeForwardProgress
		{
			get { return m_HasMadeForwardProgress; }
		}

		public bool hasExplainedThrusterMeter
		{
			get { return m_HasExplainedThrusterMeter; }
		}

		public bool hasExplainedScoring
		{
			get { return m_HasExplainedScoring; }
		}

		public bool hasExplainedMultiplierTimedOut
		{
			get { return m_HasExplainedMultiplierTimedOut; }
		}

		public bool hasExplainedMultiplierSuspended
		{
			get { return m_HasExplainedMultiplierSuspended; }
		}

		public int numJourneyLevelAndGateEntries
		{
			get { return m_JourneyLevelAndGateEntries.Count; }
		}

		public ProgressionJourneyEntry lastLevelOrGateEntry
		{
			get { return m_LastLevelOrGateEntry; }
		}

		// ===========================================================================
		// Protected Functions
		// ===========================================================================

		protected void SafeSendEvent<T>(ProgressionEventHandler<T> event_, T args_)
		{
			if (event_ != null)
			{
				event_(args_);
			}
		}

		// ===========================================================================
		// Public Static Functions
		// ===========================================================================

		public static Progression Create(User ownerUser_)
		{
			// The component sits on the owning user's GameObject, so it is enabled and disabled
			// along with it.
			Progression progression = ownerUser_.gameObject.AddComponent<Progression>();
			progression.m_OwnerUser = ownerUser_;

			return progression;
		}

		// ===========================================================================
		// MonoBehaviour Functions
		// ===========================================================================

		private void Start()
		{
		}

		/// <summary>
		/// All handlers are static events shared by every user, so each handler first checks that
		/// the event is for the owning user.
		/// </summary>
		private void OnEnable()
		{
			UserBaasShim.FetchingAllDataFromServerEvent += HandleBaasInvalidateDataEvent;
			UserBaasShim.DataLoadedEvent += HandleBaasDataLoadedEvent;
			UserBaasShim.RequestDataToSyncEvent += HandleRequestDataToSyncEvent;
			Game.LoadingFinishedEvent += HandleClearHasMadeForwardProgressEvent;
			Gifts.RedeemedGiftsAndRequestsFulfilledEvent += HandleCheckForEnoughTicketsEvent;
			Inventory.ServerInventoryLoadedEvent += HandleCheckForEnoughTicketsEvent;
			Inventory.VirtualProductPurchasedEvent += HandleCheckForEnoughTicketsEvent;
		}

		private void OnDisable()
		{
			UserBaasShim.FetchingAllDataFromServerEvent -= HandleBaasInvalidateDataEvent;
			UserBaasShim.DataLoadedEvent -= HandleBaasDataLoadedEvent;
			UserBaasShim.RequestDataToSyncEvent -= HandleRequestDataToSyncEvent;
			Game.LoadingFinishedEvent -= HandleClearHasMadeForwardProgressEvent;
			Gifts.RedeemedGiftsAndRequestsFulfilledEvent -= HandleCheckForEnoughTicketsEvent;
			Inventory.ServerInventoryLoadedEvent -= HandleCheckForEnoughTicketsEvent;
			Inventory.VirtualProductPurchasedEvent -= HandleCheckForEnoughTicketsEvent;
		}

		// ===========================================================================
		// Private Functions
		// ===========================================================================

		/// <summary>
		/// Callback for UserBaasShim.FetchingAllDataFromServerEvent.
		/// </summary>
		/// <param name="args_">The arguments for this event.</param>
		private void HandleBaasInvalidateDataEvent(EventArgsUser args_)
		{
			if (args_.user == m_OwnerUser)
			{
				m_IsServerReady = false;
			}
		}

		/// <summary>
		/// Callback for UserBaasShim.DataLoadedEvent.
		/// </summary>
		/// <param name="args_">The arguments for this event.</param>
		private void HandleBaasDataLoadedEvent(EventArgsUserDict args_)
		{
			if (args_.user == m_OwnerUser)
			{
				object val = null;
				if (args_.dict != null && args_.dict.TryGetValue("progression", out val))
				{
					// The server sends progression as a JSON string inside the dictionary, so it
					// is decoded a second time here.
					Dictionary<string, object> serverProgressionDict = (Dictionary<string, object>)Json.Deserialize(val as string);
					if (serverProgressionDict != null)
					{
						Helpers.Log(TAG + ": HandleBaasDataLoadedEvent - is about replace Progression with server's version");
						// Server data overwrites whatever was loaded from disk; once server ready,
						// LoadFromLocal no longer reads the disk.
						FromDictionary(serverProgressionDict);
						m_IsServerReady = true;

						SafeSendEvent(ServerProgressionLoadedEvent, new EventArgsUserBoolString(m_OwnerUser, true, null));

						// We now have the latest server progression, now check if we have enough tickets for any kind of gate entry
						CheckForEnoughTickets();
					}
					else
					{
						Helpers.LogWarning(TAG + ": HandleBaasDataLoadedEvent - received bad data!");
					}
				}
			}
		}

		/// <summary>
		/// Callback for UserBaasShim.RequestDataToSyncEvent
		/// </summary>
		/// <param name="args_">The arguments for this event.</param>
		private void HandleRequestDataToSyncEvent(EventArgsUser args_)
		{
			if (args_.user == m_OwnerUser)
			{
				// If there are unsaved deltas then we send them to server
				if (m_ProgressionUnsavedDeltasDict.Count > 0)
				{
					// Server readiness is dropped while deltas are in flight, so
					// CheckForEnoughTickets does nothing until server data loads again.
					m_IsServerReady = false;

					// Replace the Progression data that we send to server with the deltas that we've collected so far for this user
					m_OwnerUser.userBaasShim.AddOrReplaceDataToSend("progression_deltas", m_ProgressionUnsavedDeltasDict);

					// The deltas are cleared once they are handed over for sending, so a later
					// change starts a fresh delta set rather than resending old ones.
					m_ProgressionUnsavedDeltasDict.Clear();
				}
			}
		}

		/// <summary>
		/// Callback for when world is finished loading in game scene.
		/// </summary>
		/// <param name="args_">The arguments for this event.</param>
		private void HandleClearHasMadeForwardProgressEvent(System.EventArgs args_)
		{
			// Cleared on each game load so a new forward-progress flag means progress made since
			// that load.
			m_HasMadeForwardProgress = false;
		}
	
		/// <summary>
		/// Callback for inventory events where we try and detect if player has purchased enough tickets to enter a gate.
		/// </summary>
		/// <param name="args_">The arguments for this event.</param>
		private void HandleCheckForEnoughTicketsEvent(EventArgsUser args_)
		{
			if (args_.user == m_OwnerUser)
			{
				CheckForEnoughTickets();
			}
		}

		/// <summary>
		/// If the last entry for this user is a gate entry, check if we have enough tickets to add a gate entry.
		/// </summary>
		private void CheckForEnoughTickets()
		{
			// Needs both server and inventory data loaded, and only acts when the furthest entry
			// is a gate still to be passed.
			if (m_IsServerReady
					&& m_OwnerUser.inventory.isInventoryReady
					&& m_LastLevelOrGateEntry != null
					&& m_LastLevelOrGateEntry.style == ProgressionJourneyEntry.Style.Gate)
			{
				int amount = 0;
				// The item id pads the gate number to three digits, e.g. gate 4 gives
				// "ticket_004"; three tickets are needed to update the gate.
				if (m_OwnerUser.inventory.TryGetInventoryItemQuantity(string.Format("ticket_{0:000}", m_LastLevelOrGateEntry.nodeIndex), out amount)
						&& amount >= 3)
				{
					// Now try to update our gate entry
					UpdateGateEntry(m_LastLevelOrGateEntry.nodeIndex);
				}
			}
		}

		/// <summary>
		/// Restores progression data from local disk, but if we're server ready then we don't bother loading it from disk.
		/// </summary>
		public void LoadFromLocal()
		{
			if (!m_IsServerReady)
			{
				LoadFromDisk();
			}
		}

		/// <summary>
		/// Saves progression data to local disk.
		/// </summary>
		public void SaveToLocal()
		{
			SaveToDisk();
		}

		/// <summary>
		/// Restores progression data from local disk. Returns whether or not progression
		/// was successfully replaced.
		/// </summary>
		private bool LoadFromDisk()
		{
			// Cleared first so nothing reads progression as local-ready while it is being
			// replaced.
			m_IsLocalReady = false;

			bool progressionWasReplaced = false;

			string jsonifiedDict = PlayerPrefs.GetString(m_OwnerUser.baasId + "_progression");
			Helpers.Log(TAG + ": LoadFromDisk jsonifiedDict " + jsonifiedDict);
			if (!string.IsNullOrEmpty(jsonifiedDict))
			{
				Helpers.Log(TAG + ": LoadFromDisk is about to replace progression with local disk's data");
				IDictionary<string,object> dict = Json.Deserialize(jsonifiedDict) as IDictionary<string,object>;
				// A stored string that does not decode to a dictionary leaves progression
				// unchanged, yet the loaded event still reports success.
				progressionWasReplaced = FromDictionary(dict);
			}
			else
			{
				// Haven't saved locally so this is a new user to Evsaria the game app.
				// Initialise the new Evsaria user with the first level entry.
				InitNewUserWithFirstLocalLevelEntry();
			}

			// Set before the event is sent, so handlers of LocalProgressionLoadedEvent see
			// isLocalReady as true.
			m_IsLocalReady = true;

			Helpers.Log(TAG + ": LoadFromDisk bout to send event");
			SafeSendEvent(LocalProgressionLoadedEvent, new EventArgsUserBoolString(m_OwnerUser, true, null));

			return progressionWasReplaced;
		}

		/// <summary>
		/// Saves progression data to local disk.
		/// </summary>
		private void SaveToDisk()
		{
			// Obtain our dictionary data from the entries we have recorded.
			Dictionary<string,object> dict = ToDictionary();
			// Encode dictionary to json string so it can be saved locally to disk.
			string jsonifiedDict = Json.Serialize(dict);
			// Stash dictionary of data with baasid.
			PlayerPrefs.SetString(m_OwnerUser.baasId + "_progression", jsonifiedDict);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Restores progression data from dictionary of data.
		/// </summary>
		private bool FromDictionary(IDictionary<string,object> dict_)
		{
			// Missing keys keep their current values rather than resetting them, so a partial
			// dictionary merges into existing state.
			bool wasReplaced = false;

			if (dict_ != null)
			{
				object val = null;
				if (dict_.TryGetValue("ever_fb", out val))
				{
					m_HasEverConnectedToFacebook = Convert.ToBoolean(val);
				}
				if (dict_.TryGetValue("lifetime_pins", out val))
				{
					m_LifetimeNumPinsCollected = Convert.ToUInt32(val);
				}
				if (dict_.TryGetValue("lifetime_stars", out val))
				{
					m_LifetimeNumStarsEarned = Convert.ToUInt32(val);
				}
				if (dict_.TryGetValue("ftue_thruster", out val))
				{
					m_HasExplainedThrusterMeter = Convert.ToBoolean(val);
				}
				if (dict_.TryGetValue("ftue_scoring", out val))
				{
					m_HasExplainedScoring = Convert.ToBoolean(val);
				}
				if (dict_.TryGetValue("ftue_mult_timed_out", out val))
				{
					m_HasExplainedMultiplierTimedOut = Convert.ToBoolean(val);
				}
				if (dict_.TryGetValue("ftue_mult_suspended", out val))
				{
					m_HasExplainedMultiplierSuspended = Convert.ToBoolean(val);
				}

				object journeyLGValue;
				if (dict_.TryGetValue("journey_l_and_g", out journeyLGValue))
				{
					Dictionary <string, object> journeyLGDict = journeyLGValue as Dictionary <string,object>;
					m_JourneyLevelAndGateEntries.Clear();
					// Throws if "journey_l_and_g" holds something other than a dictionary, since
					// the 'as' cast then yields null.
					foreach (KeyValuePair<string, object> entry in journeyLGDict)
					{
						object entryValue = entry.Value;
						if (entryValue != null)
						{
							Dictionary<string, object> entryDict = entryValue as Dictionary<string, object>;
							if (entryDict != null)
							{
								ProgressionJourneyEntry progressionEntry = ProgressionJourneyEntry.SmartCreate(entry.Key, entryDict);
								if (progressionEntry != null)
								{
									m_JourneyLevelAndGateEntries.Add(progressionEntry);
								}
							}
						}
					}

					// Sorted by journeyNodeIndex so the last element is the furthest entry
					// reached; FindLastLevelOrGateEntry and FindLastLevelEntry both rely on this
					// order.
					m_JourneyLevelAndGateEntries.Sort (delegate (ProgressionJourneyEntry a, ProgressionJourneyEntry b) {
						return a.journeyNodeIndex.CompareTo(b.journeyNodeIndex);
					});
				}
				// Runs even when "journey_l_and_g" is absent, so the last entry then comes from
				// whatever list was already in memory.
				m_LastLevelOrGateEntry = FindLastLevelOrGateEntry();

				object journeyBValue;
				if (dict_.TryGetValue("journey_b", out journeyBValue))
				{
					Dictionary <string, object> journeyBDict = journeyBValue as Dictionary <string,object>;
					m_JourneyBonusEntries.Clear();
					// Bonus entries are not sorted, because only lookups by node index and name
					// are done on this list.
					foreach (KeyValuePair<string, object> entry in journeyBDict)
					{
						object entryValue = entry.Value;
						if (entryValue != null)
						{
							Dictionary<string, object> entryDict = entryValue as Dictionary<string, object>;
							if (entryDict != null)
							{
								ProgressionJourneyEntry progressionEntry = ProgressionJourneyEntry.SmartCreate(entry.Key, entryDict);
								if (progressionEntry != null)
								{
									m_JourneyBonusEntries.Add(progressionEntry);
								}
							}
						}
					}
				}
				wasReplaced = true;
			}

			return wasReplaced;
		}

		/// <summary>
		/// Outputs a dictionary.
		/// </summary>
		private Dictionary<string,object> ToDictionary()
		{
			Dictionary<string,object> dict = new Dictionary<string,object>();

			dict["ever_fb"] = m_HasEverConnectedToFacebook;
			dict["lifetime_pins"] = m_LifetimeNumPinsCollected;
			dict["lifetime_stars"] = m_LifetimeNumStarsEarned;
			dict["ftue_thruster"] = m_HasExplainedThrusterMeter;
			dict["ftue_scoring"] = m_HasExplainedScoring;
			dict["ftue_mult_timed_out"] = m_HasExplainedMultiplierTimedOut;
			dict["ftue_mult_suspended"] = m_HasExplainedMultiplierSuspended;

			Dictionary<string,object> journeyLGDict = new Dictionary<string,object>();
			for (int i = 0; i < m_JourneyLevelAndGateEntries.Count; i++)
			{
				Dictionary<string,object> entryDict = m_JourneyLevelAndGateEntries[i].ToDictionary();
				if (entryDict != null)
				{
					// Entries are keyed by nodeName, so two entries with the same name would make
					// Add throw.
					journeyLGDict.Add(m_JourneyLevelAndGateEntries[i].nodeName, entryDict);
				}
			}
			dict["journey_l_and_g"] = journeyLGDict;

			Dictionary<string,object> journeyBDict = new Dictionary<string,object>();
			for (int i = 0; i < m_JourneyBonusEntries.Count; i++)
			{
				Dictionary<string,object> entryDict = m_JourneyBonusEntries[i].ToDictionary();
				if (entryDict != null)
				{
					journeyBDict.Add(m_JourneyBonusEntries[i].nodeName, entryDict);
				}
			}
			dict["journey_b"] = journeyBDict;

			return dict;
		}

		public void SetHasEverConnectedToFacebook(bool hasConnected_)
		{
			// Skips the save when the value does not change. This flag is only stored on disk and
			// is not queued as a server delta.
			if (m_HasEverConnectedToFacebook != hasConnected_)
			{
				m_HasEverConnectedToFacebook = hasConnected_;
				SaveToLocal();
			}
		}

		public void SetHasExplainedThrusterMeter(bool hasExplained_)
		{
			if (m_HasExplainedThrusterMeter != hasExplained_)
			{
				m_HasExplainedThrusterMeter = hasExplained_;
				SaveToLocal();

				// Queued after the local save, so the delta holds the latest value until the next
				// sync request takes it.
				m_ProgressionUnsavedDeltasDict["ftue_thruster"] = hasExplained_;
			}
		}

		public void SetHasExplainedScoring(bool hasExplained_)
		{
			if (m_HasExplainedScoring != hasExplained_)
			{
				m_HasExplainedScoring = hasExplained_;
				SaveToLocal();

				m_ProgressionUnsavedDeltasDict["ftue_scoring"] = hasExplained_;
			}
		}

		public void SetHasExplainedMultiplierTimedOut(bool hasExplained_)
		{
			if (m_HasExplainedMultiplierTimedOut != hasExplained_)
			{
				m_HasExplainedMultiplierTimedOut = hasExplained_;
				SaveToLocal();

				m_ProgressionUnsavedDeltasDict["ftue_mult_timed_out"] = hasExplained_;
			}
		}

		public void SetHasExplainedMultiplierSuspended(bool hasExplained_)
		{
			if (m_HasExplainedMultiplierSuspended != hasExplained_)
			{
				m_HasExplainedMultiplierSuspended = hasExplained_;
				SaveToLocal();

				m_ProgressionUnsavedDeltasDict["ftue_mult_suspended"] = hasExplained_;
			}
		}

		/// <summary>
		/// Adds the new or replaces journey entry in unsaved deltas dictionary for the server user.
		/// </summary>
		private void AddOrReplaceJourneyEntryInUnsavedDeltas(ProgressionJourneyEntry entry_)
		{
			// Levels and gates go under "journey_l_and_g"; every other entry type, such as bonus
			// rooms, goes under "journey_b".
			if (entry_.GetType() == typeof(ProgressionJourneyEntryGate) || entry_.GetType() == typeof(ProgressionJourneyEntryLevel))
			{
				Dictionary<string, object> journeyLGDict = null;
				object journeyLGValue;
				if (m_ProgressionUnsavedDeltasDict.TryGetValue("journey_l_and_g", out journeyLGValue))
				{
					journeyLGDict = journeyLGValue as Dictionary<string, object>;
				}
				else
				{
					journeyLGDict = new Dictionary<string, object>();
				}

				// A later change to the same node replaces its earlier unsent delta, so only the
				// newest state is sent.
				journeyLGDict[entry_.nodeName] = entry_.ToDictionary();
				m_ProgressionUnsavedDeltasDict["journey_l_and_g"] = journeyLGDict;
			}
			else
			{
				Dictionary<string, object> journeyBDict = null;
				object journeyBValue;
				if (m_ProgressionUnsavedDeltasDict.TryGetValue("journey_b", out journeyBValue))
				{
					journeyBDict = journeyBValue as Dictionary<string, object>;
				}
				else
				{
					journeyBDict = new Dictionary<string, object>();
				}

				journeyBDict[entry_.nodeName] = entry_.ToDictionary();
				m_ProgressionUnsavedDeltasDict["journey_b"] = journeyBDict;
			}
		}

		/// <summary>
		/// Adds the gate entry for the specified node index if it doesn't already exist.
		/// </summary>
		public void AddGateEntry(int nodeIndex_)
		{
			ProgressionJourneyEntryGate gateEntry = FindGateEntryByNodeIndex(nodeIndex_);
			if (gateEntry == null)
			{
				gateEntry = ProgressionJourneyEntryGate.Create(nodeIndex_);
				m_JourneyLevelAndGateEntries.Add(gateEntry);
				AddOrReplaceJourneyEntryInUnsavedDeltas(gateEntry);
				// New entries are appended without sorting, so this field tracks the newest entry
				// directly instead of using list order.
				m_LastLevelOrGateEntry = gateEntry;

				// Detect forward progress so we can trigger World to go forward
				m_HasMadeForwardProgress = true;
				SafeSendEvent(MadeForwardProgressEvent, new EventArgsUser(m_OwnerUser));
			}
			else
			{
				Helpers.LogWarning(TAG + ": AddGateEntry tried to add a new entry for " + nodeIndex_ + " although we already have one!");
			}
		}

		public void UpdateGateEntry(int nodeIndex_)
		{
			ProgressionJourneyEntryGate gateEntry = FindGateEntryByNodeIndex(nodeIndex_);

			if (gateEntry != null)
			{
				bool wasComplete = gateEntry.isComplete;

				// Only acts when the entry reports a change; the completion check below fires only
				// on the first change from incomplete to complete.
				if (gateEntry.UpdateGateEntry(true))
				{
					// If the entry is complete, we have to immediately add or update the world entry
					if (!wasComplete && gateEntry.isComplete)
					{
						// Get the level following the gate.
						int levelNumber = (nodeIndex_ * GlobalConfig.instance.numLevelsPerGate) + 1;

						// We have demonstrated forward progress, so add the entry for the next level after this gate.
						AddLevelEntry(levelNumber);
					}
					// Queued after AddLevelEntry so both the new level and the updated gate are in
					// the same delta set.
					AddOrReplaceJourneyEntryInUnsavedDeltas(gateEntry);
	
					// We want to make sure any changes are saved to disk.
					SaveToLocal();
				}
			}
		}

		/// <summary>
		/// Sets up a new user who was never registered.  Could be a preexisting FB user
		/// that has never played Evsaria before or someone completely new.
		/// </summary>
		public void InitNewUserWithFirstLocalLevelEntry()
		{
			ProgressionJourneyEntryLevel existingLevelEntry = FindLevelEntryByNodeIndex(1);
			if (existingLevelEntry == null)
			{
				existingLevelEntry = ProgressionJourneyEntryLevel.Create(1);
				m_JourneyLevelAndGateEntries.Add(existingLevelEntry);
				m_LastLevelOrGateEntry = existingLevelEntry;

				// We have demonstrated forward progress, so stash everything
				m_HasMadeForwardProgress = true;
				SaveToLocal();
				SafeSendEvent(MadeForwardProgressEvent, new EventArgsUser(m_OwnerUser));
			}
			else
			{
				Helpers.LogWarning(TAG + ": SetupNewUserWithFirstLevelEntry tried to add a new entry for Level: " + 1 + " although we already have one!");
			}
		}

		/// <summary>
		/// Adds the level entry for the specified node index if it doesn't already exist.
		/// </summary>
		public void AddLevelEntry(int nodeIndex_)
		{
			ProgressionJourneyEntryLevel levelEntry = FindLevelEntryByNodeIndex(nodeIndex_);
			if (levelEntry == null)
			{
				levelEntry = ProgressionJourneyEntryLevel.Create(nodeIndex_);
				m_JourneyLevelAndGateEntries.Add(levelEntry);
				AddOrReplaceJourneyEntryInUnsavedDeltas(levelEntry);
				m_LastLevelOrGateEntry = levelEntry;

				// Detect forward progress so we can trigger World to go forward
				m_HasMadeForwardProgress = true;
				SafeSendEvent(MadeForwardProgressEvent, new EventArgsUser(m_OwnerUser));
			}
			else
			{
				Helpers.LogWarning(TAG + ": AddLevelEntry tried to add a new entry for Level: " + nodeIndex_ + " although we already have one!");
			}
		}

		/// <summary>
		/// Updates the level entry for the node index with the specified data.
		/// </summary>
		public void UpdateLevelEntry(int nodeIndex_, bool isComplete_, int totalScore_, float maxTotalScorePercent_, int starRating_, float totalTime_, int exitCollectorTier_)
		{
			ProgressionJourneyEntryLevel levelEntry = FindLevelEntryByNodeIndex(nodeIndex_);

			if (levelEntry != null)
			{
				bool wasComplete = levelEntry.isComplete;
				int oldStarRating = levelEntry.starRating;

				if (levelEntry.UpdateLevelEntry(isComplete_, totalScore_, maxTotalScorePercent_, starRating_, totalTime_, exitCollectorTier_))
				{
					// If the entry is now complete, we have to immediately add or update the world entry
					if (!wasComplete && levelEntry.isComplete)
					{
						// Create Gate on completing specific levels
						if (nodeIndex_ > 1 && nodeIndex_ % GlobalConfig.instance.numLevelsPerGate == 0)
						{
							// Completing the last level before a gate unlocks that gate.
							int gateNumber = nodeIndex_ / GlobalConfig.instance.numLevelsPerGate;
							AddGateEntry(gateNumber);
						}
						else // NORMAL
						{
							// We have demonstrated forward progress, so add the entry for the next level.
							AddLevelEntry(nodeIndex_ + 1);
						}
					}
					// Only star gains count toward the lifetime total; a lower rating never takes
					// stars away.
					if (oldStarRating < levelEntry.starRating)
					{
						// Adds just the difference, e.g. going from 1 to 3 stars adds 2.
						UpdateLifetimeNumStarsEarned((uint)(levelEntry.starRating - oldStarRating));
					}
					AddOrReplaceJourneyEntryInUnsavedDeltas(levelEntry);

					// We want to make sure any changes are saved to disk.
					SaveToLocal();
				}
			}
			else
			{
				Helpers.LogWarning(TAG + ": UpdateLevelEntry couldn't find the level entry " + nodeIndex_ + " to update!");
			}
		}

		/// <summary>
		/// Adds the bonus entry for the specified node index if it doesn't already exist.
		/// </summary>
		public void AddBonusEntry(int nodeIndex_)
		{
			ProgressionJourneyEntryBonus bonusEntry = FindBonusEntryByNodeIndex(nodeIndex_);
			if (bonusEntry == null)
			{
				bonusEntry = ProgressionJourneyEntryBonus.Create(nodeIndex_);
				m_JourneyBonusEntries.Add(bonusEntry);
				AddOrReplaceJourneyEntryInUnsavedDeltas(bonusEntry);

				SafeSendEvent(UnlockedNewBonusEvent, new EventArgsUser(m_OwnerUser));
			}
			else
			{
				Helpers.LogWarning(TAG + ": AddBonusEntry tried to add a new entry for " + nodeIndex_ + " although we already have one!");
			}
		}

		/// <summary>
		/// Updates the bonus entry for the node index with the specified data.
		/// </summary>
		public void UpdateBonusEntry(int nodeIndex_, bool isComplete_, int totalScore_, float maxTotalScorePercent_, int starRating_, float totalTime_, int exitCollectorTier_)
		{
			ProgressionJourneyEntryBonus bonusEntry = FindBonusEntryByNodeIndex(nodeIndex_);

			if (bonusEntry != null)
			{
				int oldStarRating = bonusEntry.starRating;

				if (bonusEntry.UpdateBonusEntry(isComplete_, totalScore_, maxTotalScorePercent_, starRating_, totalTime_, exitCollectorTier_))
				{
					if (oldStarRating < bonusEntry.starRating)
					{
						UpdateLifetimeNumStarsEarned((uint)(bonusEntry.starRating - oldStarRating));
					}
					AddOrReplaceJourneyEntryInUnsavedDeltas(bonusEntry);

					// We want to make sure any changes are saved to disk.
					SaveToLocal();
				}
			}
			else
			{
				Helpers.LogWarning(TAG + ": UpdateBonusEntry couldn't find the bonus entry " + nodeIndex_ + " to update!");
			}
		}

		/// <summary>
		/// Finds the level entry for the specified node index.
		/// </summary>
		public ProgressionJourneyEntryLevel FindLevelEntryByNodeIndex(int nodeIndex_)
		{
			// The style is checked before the cast, so a gate with the same node index is never
			// returned as a level.
			ProgressionJourneyEntry levelEntry = m_JourneyLevelAndGateEntries.Find(x => x.nodeIndex == nodeIndex_ && x.style == ProgressionJourneyEntry.Style.Level);

			if (levelEntry != null)
			{
				return (ProgressionJourneyEntryLevel)levelEntry;
			}

			return null; // Nothing
		}

		/// <summary>
		/// Finds the gate entry for the specified node index.
		/// </summary>
		public ProgressionJourneyEntryGate FindGateEntryByNodeIndex(int nodeIndex_)
		{
			ProgressionJourneyEntry gateEntry = m_JourneyLevelAndGateEntries.Find(x => x.nodeIndex == nodeIndex_ && x.style == ProgressionJourneyEntry.Style.Gate);

			if (gateEntry != null)
			{
				return (ProgressionJourneyEntryGate)gateEntry;
			}

			return null; // Nothing
		}

		/// <summary>
		/// Finds a bonus entry via its bonus node index.
		/// </summary>
		public ProgressionJourneyEntryBonus FindBonusEntryByNodeIndex(int nodeIndex_)
		{
			ProgressionJourneyEntry bonusEntry = m_JourneyBonusEntries.Find(x => x.nodeIndex == nodeIndex_ && x.style == ProgressionJourneyEntry.Style.Bonus);

			if (bonusEntry != null)
			{
				return (ProgressionJourneyEntryBonus)bonusEntry;
			}

			return null; // Nothing
		}

		public ProgressionJourneyEntry FindEntryByNodeName(string nodeName_)
		{
			// Level and gate entries are searched before bonus entries, so a name found in both
			// lists returns the level or gate.
			ProgressionJourneyEntry entry = m_JourneyLevelAndGateEntries.Find(x => x.nodeName == nodeName_);
			if (entry == null)
			{
				entry = m_JourneyBonusEntries.Find(x => x.nodeName == nodeName_);
			}

			return entry;
		}

		/// <summary>
		/// Finds entry via its journeyNodeIndex.
		/// </summary>
		public ProgressionJourneyEntry FindEntryByJourneyNodeIndex(int journeyNodeIndex_)
		{
			ProgressionJourneyEntry entry = m_JourneyLevelAndGateEntries.Find(x => x.journeyNodeIndex == journeyNodeIndex_);

			if (entry != null)
			{
				return entry;
			}

			return null; // not found
		}

		/// <summary>
		/// Finds the level or gate entry after the one with the specified node name.
		/// </summary>
		public ProgressionJourneyEntry FindNextLevelOrGateEntryByNodeName(string nodeName_)
		{
			ProgressionJourneyEntry entry = FindEntryByNodeName(nodeName_);

			if (entry != null)
			{
				if (entry.style == ProgressionJourneyEntry.Style.Level || entry.style == ProgressionJourneyEntry.Style.Gate)
				{
					return FindNextLevelOrGateEntryByJourneyNodeIndex(entry.journeyNodeIndex);
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the level or gate entry after the one with the specified journey node index.
		/// </summary>
		public ProgressionJourneyEntry FindNextLevelOrGateEntryByJourneyNodeIndex(int journeyNodeIndex_)
		{
			// Relies on journey node indexes running one after another with no gaps.
			return FindEntryByJourneyNodeIndex(journeyNodeIndex_ + 1);
		}

		/// <summary>
		/// Find last level or gate entry.
		/// </summary>
		private ProgressionJourneyEntry FindLastLevelOrGateEntry()
		{
			if (m_JourneyLevelAndGateEntries.Count > 0)
			{
				// The last gate or level entry in the list.
				return m_JourneyLevelAndGateEntries[m_JourneyLevelAndGateEntries.Count - 1];
			}
			return null;
		}

		/// <summary>
		/// Find last entry that is level (not gate).
		/// </summary>
		private ProgressionJourneyEntryLevel FindLastLevelEntry()
		{
			ProgressionJourneyEntry progressionEntry = null;

			if (m_JourneyLevelAndGateEntries.Count > 0)
			{
				// The last gate or level entry in the list.
				progressionEntry = m_JourneyLevelAndGateEntries[m_JourneyLevelAndGateEntries.Count - 1];
				if (progressionEntry.style == ProgressionJourneyEntry.Style.Gate)
				{
					// The last entry was a gate, so there isn't actually a level entry, we want the entry before gate.
					progressionEntry = m_JourneyLevelAndGateEntries[m_JourneyLevelAndGateEntries.Count - 2];
				}
			}
			// Returns null when the list is empty, and the cast throws if the chosen entry is not
			// a level.
			return (ProgressionJourneyEntryLevel)progressionEntry;
		}

		private void UpdateLifetimeNumStarsEarned(uint amountToAdd_)
		{
			m_LifetimeNumStarsEarned += amountToAdd_;
			// The delta is added to any amount already queued, so several gains before a sync are
			// sent as one sum.
			Helpers.AdjustNumberInDict(amountToAdd_, "lifetime_stars", ref m_ProgressionUnsavedDeltasDict);

			// Every threshold is checked each time, so a large gain can unlock several bonus rooms
			// in one call.
			for (int i = 0; i < GlobalConfig.instance.bonusStarReqList.Count; i++)
			{
				if (m_LifetimeNumStarsEarned >= GlobalConfig.instance.bonusStarReqList[i])
				{
					// Convert from from array index to bonus room number
					int nodeIndex = i + 1;
					if (FindBonusEntryByNodeIndex(nodeIndex) == null)
					{
						// We don't have a bonus entry for this index, so add it
						AddBonusEntry(nodeIndex);
						// Saves for each new room because AddBonusEntry itself does not write to
						// disk.
						SaveToLocal();
					}
				}
			}
		}

		public void UpdateLifetimeNumPinsCollected(uint amountToAdd_)
		{
			m_LifetimeNumPinsCollected += amountToAdd_;
			// Pins are only queued for the server here and are not saved to disk until some later
			// SaveToLocal.
			Helpers.AdjustNumberInDict(amountToAdd_, "lifetime_pins", ref m_ProgressionUnsavedDeltasDict);
		}

		public List<PowerupSpec> GetUnlockedPowerupSpecs()
		{
			List<PowerupSpec> powerupSpecs = null;

			if (m_OwnerUser.isFullyLoggedIn)
			{
				ProgressionJourneyEntryLevel lastLevelEntry = FindLastLevelEntry();
				if (lastLevelEntry != null)
				{
					// The node index of the last level entry is the highest level reached.
					int lastLevelNumber = lastLevelEntry.nodeIndex;
					// Powerups unlock at the highest level reached, including one not yet
					// completed.
					if (lastLevelNumber > 0) // We don't care about unlocking powerups for anything less than level 1.
					{
						for (int i = 0; i < GlobalConfig.instance.powerupSpecList.Count; i++)
						{
							if (GlobalConfig.instance.powerupSpecList[i].unlockedAtLevel <= lastLevelNumber)
							{
								if (powerupSpecs == null)
								{
									powerupSpecs = new List<PowerupSpec>();
								}

								powerupSpecs.Add(GlobalConfig.instance.powerupSpecList[i]);
							}
						}
					}
				}
			}

			if (powerupSpecs != null)
			{
				// Returns null rather than an empty list when nothing is unlocked or the user is
				// not fully logged in; the result is ordered by unlock level.
				powerupSpecs.Sort (delegate (PowerupSpec a, PowerupSpec b) {
					return a.unlockedAtLevel.CompareTo(b.unlockedAtLevel);
				});
			}

			// Callers must handle a null result.
			return powerupSpecs;
		}
	}
}
