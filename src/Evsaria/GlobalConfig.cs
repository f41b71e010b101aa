/*
 * Holds game-wide settings in a singleton that is created when first accessed: level and bonus
 * order lists, bonus star requirements, powerup specs built in Awake, top bucket scores, and
 * per-scene level spec overrides read from the Parse "level_specs" class. An override fetch starts
 * when platform data loads. Another starts when the app returns from the background, if the user
 * is fully logged in and the refresh interval has passed. The query's continuation clears the busy
 * flag itself, then queues logging, error handling and the dictionary fill onto Loom's main-thread
 * queue. Lookups return nothing until that queued work sets the ready flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lanviria;
using Parse;

namespace Evsaria
{
	public class GlobalConfig : MonoBehaviour
	{
		private static readonly string TAG = typeof(GlobalConfig).Name;

		/// <summary>
		/// When no instance exists yet, this clones the GlobalConfig prefab from Resources and
		/// keeps that clone's component. Unity runs Awake inside Instantiate, so the returned
		/// object already survives scene loads and has its powerup list.
		/// </summary>
		public static GlobalConfig instance {
			get {
				if (m_Instance == null) {
					GameObject dupe = Instantiate(Resources.Load("Prefabs/GlobalConfig")) as GameObject;
					m_Instance = dupe.GetComponent<GlobalConfig>();
				}
				return m_Instance;
			}
		}
		private static GlobalConfig m_Instance;

		int m_NumLevelsPerGate = 20;
		public int numLevelsPerGate { get { return m_NumLevelsPerGate; } }

		#region LEVEL ORDER STUFFFFFFFFFFFFFF
		[SerializeField] List<string> m_LevelOrderList = new List<string>();
		public List<string> levelOrderList { get { return m_LevelOrderList; } }

		[SerializeField] List<string> m_BonusOrderList = new List<string>();
		public List<string> bonusOrderList { get { return m_BonusOrderList; } }

		[SerializeField] List<int> m_BonusStarReqList = new List<int>();
		public List<int> bonusStarReqList { get { return m_BonusStarReqList; } }
		#endregion

		List<PowerupSpec> m_PowerupSpecList;
		public List<PowerupSpec> powerupSpecList { get { return m_PowerupSpecList; } }

		int[] m_TopBucketScores = {100, 200, 300};
		public int[] topBucketScores { get { return m_TopBucketScores; } }

		#region REMOTE LIVE OPS SPEC FILES
		Dictionary<string, LevelSpecOverride> m_LevelSpecOverrides = new Dictionary<string, LevelSpecOverride>();

		// Fetching data...
		bool m_IsBusyFetchingLevelSpecOverrides = false;
		public bool isBusyFetchingLevelSpecOverrides { get { return m_IsBusyFetchingLevelSpecOverrides; } }

		bool m_AreLevelSpecOverridesReady = false;
		public bool areLevelSpecOverridesReady { get { return m_AreLevelSpecOverridesReady; } }

		/// <summary>
		/// Starting at DateTime.MinValue means the first check after returning from the background
		/// finds the next refresh time already past, so that check fetches.
		/// </summary>
		DateTime m_LastLevelSpecOverridesRefreshDateTime = DateTime.MinValue;
		public DateTime lastLevelSpecOverridesRefreshDateTime { get { return m_LastLevelSpecOverridesRefreshDateTime; } }
		/// <summary>
		/// This is read as milliseconds by AddMilliseconds and is filled by the platform lookup
		/// each time the app returns from the background.
		/// </summary>
		double m_LevelSpecOverridesRefreshRate;
		#endregion


		void OnEnable()
		{
			Platform.DataLoadedEvent += HandlePlatformDataLoadedEvent;
			Main.AppReturnFromBackgroundEvent += HandleAppReturnFromBackgroundEvent;
		}

		void OnDisable()
		{
			Platform.DataLoadedEvent -= HandlePlatformDataLoadedEvent;
			Main.AppReturnFromBackgroundEvent -= HandleAppReturnFromBackgroundEvent;
		}

		void HandlePlatformDataLoadedEvent(EventArgs args_) {
			FetchLevelSpecOverridesFromServer();
		}

		/// <summary>
		/// Here is a worked case: last refresh 12:00:00 UTC and a rate of 300000 ms put the next
		/// refresh at 12:05. Returning at 12:03 leaves t at +2 minutes, so nothing is fetched.
		/// Returning at 12:06 gives a negative t, so a fetch runs. If no rate is available, it
		/// always fetches.
		/// </summary>
		void HandleAppReturnFromBackgroundEvent(EventArgs args_) {
			if (Main.instance.user.isFullyLoggedIn) {
				if (Platform.instance.TryGetLevelSpecOverridesRefreshRate(out m_LevelSpecOverridesRefreshRate)) {
					DateTime nextDateTime = m_LastLevelSpecOverridesRefreshDateTime.AddMilliseconds(m_LevelSpecOverridesRefreshRate);
					TimeSpan t = nextDateTime - DateTime.UtcNow;
					if (t <= TimeSpan.Zero) {
						FetchLevelSpecOverridesFromServer();
					}
				} else {
					FetchLevelSpecOverridesFromServer();
				}
			}
		}

		void Awake()
		{
			GameObject.DontDestroyOnLoad( this );

			m_PowerupSpecList = new List<PowerupSpec>(3);
			m_PowerupSpecList.Add( PowerupSpec.Create(EvsariaHelpers.PowerupStyle.Fire, "fire", "fire_small", "Fire Booster", "Burn through marbles with ease!", "power_fire", 8, BallModifier.Style.Fire) );
			m_PowerupSpecList.Add( PowerupSpec.Create(EvsariaHelpers.PowerupStyle.Teleport, "teleport", "teleport_small", "Teleporter", "Transport Riff to the highest green marble in the level!", "power_teleport", 10, BallModifier.Style.Teleport) );
		}

		public bool TryGetPowerupSpec( EvsariaHelpers.PowerupStyle powerupStyle_, out PowerupSpec powerupSpec_ )
		{
			// List.Find returns null when no spec has this style, so the method then returns
			// false. When several specs match, the first one wins.
			powerupSpec_ = m_PowerupSpecList.Find( (PowerupSpec ps) => { return ps.powerupStyle == powerupStyle_; } );
			if( powerupSpec_ != null )
				return true;
			return false;
		}

		#region LEVEL SPEC OVERRIDE METHODS
		public void FetchLevelSpecOverridesFromServer() {
			// The ready flag is cleared before the fetch call. If that call is then skipped
			// because a query is already pending, lookups still report nothing until the pending
			// query finishes.
			m_AreLevelSpecOverridesReady = false;
			ParseDoFetchLevelSpecOverridesFromServer();
		}

		protected void ParseDoFetchLevelSpecOverridesFromServer() {
      // Only one query runs at a time. The busy flag is cleared in the continuation or in the
      // catch below.
      if (m_IsBusyFetchingLevelSpecOverrides) { return; }
      m_IsBusyFetchingLevelSpecOverrides = true;
      Lanviria.Helpers.Log(TAG + ": Attempting ParseDoFetchLevelSpecOverridesFromServer...");
      // Old overrides are dropped before the query starts, so a failed fetch leaves the dictionary
      // empty.
      if (m_LevelSpecOverrides != null) { m_LevelSpecOverrides.Clear(); }

			DateTime startDateTime = DateTime.UtcNow;
			try {
				ParseQuery<ParseObject> query = ParseObject.GetQuery("level_specs");

				query.FindAsync().ContinueWith((t) => {
					m_IsBusyFetchingLevelSpecOverrides = false;
					double totalSeconds = (DateTime.UtcNow - startDateTime).TotalSeconds;

					if (t.IsFaulted || t.IsCanceled) {
						ParseException error = null;
						// Only the first inner exception is used; another kind leaves it null.
						if (t.Exception != null) {
							foreach (var e in t.Exception.InnerExceptions) {
								error = e as ParseException;
								break;
							}
						}

						Loom.QueueOnMainThread(() => {
							Lanviria.Helpers.LogWarning(TAG + ": ParseDoFetchLevelSpecOverridesFromServer - took " + totalSeconds + "s.  Failed with error.Message: '" + (error != null ? error.Message : null) + "', and error.Code: "+(error != null ? error.Code.ToString() : null));
							// A retry callback is registered with the network error system, which
							// can run the fetch again. No payload is passed.
							NetErrorSystem.instance.AddError(ParseRetryFetchLevelSpecOverridesFromServer, null);
						});
					} else {
						var results = t.Result;
						Loom.QueueOnMainThread(() => {
							Lanviria.Helpers.Log(TAG + ": ParseDoFetchLevelSpecOverridesFromServer - took " + totalSeconds + "s.  Found parse data: " + results);
							// Entries that LevelSpecOverride.Create turns into null are skipped.
							// Two entries with the same scene name leave only the later one.
							foreach (ParseObject po in results) {
								LevelSpecOverride lso = LevelSpecOverride.Create(po);
								if (lso != null) {
									m_LevelSpecOverrides[lso.sceneName] = lso;
								}
							}

							// The timestamp moves only on success, so after a failure the
							// background-return check still measures from the last good refresh.
							m_LastLevelSpecOverridesRefreshDateTime = DateTime.UtcNow;
							m_AreLevelSpecOverridesReady=true;
						});
					}
				});
			} catch (InvalidOperationException e) {
				Lanviria.Helpers.LogWarning(TAG + ": ParseDoFetchLevelSpecOverridesFromServer - Failed with e.Message: " + e.Message);
				m_IsBusyFetchingLevelSpecOverrides = false;
				// The error message offers the same retry path as a failed query, through a dialog
				// with a cancel button.
				GenericGuiErrorMessage.Create().Trigger( Lanviria.Helpers.LOCAL_ERROR_MSG + e.Message, ParseRetryFetchLevelSpecOverridesFromServer, null, GenericGuiErrorMessage.Style.CancelButton );
			}
		}

		protected void ParseRetryFetchLevelSpecOverridesFromServer(object data_) {
			ParseDoFetchLevelSpecOverridesFromServer();
		}

		/// <summary>
		/// This returns false with a null result while overrides are not ready, even if the
		/// dictionary already holds entries.
		/// </summary>
		public bool TryGetLevelSpecOverride( string sceneName_, out LevelSpecOverride levelSpecOverride_ )
		{
			levelSpecOverride_ = null;
			if( m_AreLevelSpecOverridesReady ) {
				return m_LevelSpecOverrides.TryGetValue(sceneName_, out levelSpecOverride_);
			}
			return false;
		}
		#endregion
	}
}
