/*
 * Per-scene level component that exposes editor-set rules (style, FTUE flags, ball count, thruster
 * and powerup availability, scoring, special pins) through read-only properties and a static
 * instance. In play mode, Awake registers the instance, fills the loaded scene name if it is
 * empty, enables Main and loads the HUD, and Start raises LevelLoadedEvent. The first Update after
 * that initializes goals, spreads the special pins, fills all remaining spots with blue pins,
 * builds star thresholds and raises PinDistributionFinishedEvent. A game reset clears the ready
 * flag, so this setup runs again on the next Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lanviria;

namespace Evsaria
{
	// Component that creates the allocation of pins
	[ExecuteInEditMode]
	public class Level : MonoBehaviour
	{
		#region Events

		public delegate void LevelEventHandler<T>(T args_);
		public static event LevelEventHandler<System.EventArgs> LevelLoadedEvent = null; // Raised at the end of the level's Start() method.
		public static event LevelEventHandler<System.EventArgs> PinDistributionFinishedEvent = null; // Raised from Update when the level is done parceling out all the pins.

		#endregion

		protected void SafeSendEvent<T>(LevelEventHandler<T> event_, T args_) { if (null != event_) event_(args_); }

		public enum Style { Standard, Bonus }

		// editor settings
		[SerializeField] private Style m_Style;
		[SerializeField] private bool m_IsShowPlayButtonOnMission;
		[SerializeField] private bool m_IsFtueCollectorBuckets;
		[SerializeField] private bool m_IsFtueScoring;
		[SerializeField] private bool m_IsFtueMultiplier;
		[SerializeField] private bool m_IsDynamicFtueMultiplier = true;
		[SerializeField] private bool m_IsFtuePinValues;
		[SerializeField] private int m_StartingBallCount = 3;
		[SerializeField] private bool m_IsThrusterAvailable = true;
		[SerializeField] private bool m_IsPowerupsAvailable = true;
		[SerializeField] private ScoringSpec m_ScoringSpec;
		/// <summary>
		/// Each entry gives a special pin style and how many of that style
		/// EvenlyDistributeSpecialPins places during setup.
		/// </summary>
		[SerializeField] private List<SpecialPinEntry> m_SpecialPinAmounts = new List<SpecialPinEntry>();


		// assigned at runtime
		private static Level m_Instance;
		private bool m_IsReady;

		// properties

		public static Level instance
		{
			get
			{
				if (m_Instance == null)
				{
					// Logs an error when no level scene is loaded, but still returns null;
					// isInstanceValid makes the same check without logging.
					Helpers.LogError("No Level instance.  Can only get an instance by loading a Level*.unity");
				}
				return m_Instance;
			}
		}

		public static bool isInstanceValid
		{
			get { return m_Instance != null; }
		}
		
		public bool isReady
		{
			get { return m_IsReady; }
		}
		
		public Style style
		{
			get { return(m_Style); }
		}
		
		public bool isShowPlayButtonOnMission
		{
			get { return(m_IsShowPlayButtonOnMission); }
		}
		
		public bool isFtueCollectorBuckets
		{
			get { return(m_IsFtueCollectorBuckets); }
		}
		
		public bool isFtueScoring
		{
			get { return(m_IsFtueScoring); }
		}
		
		public bool isFtueMultiplier
		{
			get { return(m_IsFtueMultiplier); }
		}
		
		public bool isDynamicFtueMultiplier
		{
			get { return(m_IsDynamicFtueMultiplier); }
		}
		
		public bool isFtuePinValues
		{
			get { return(m_IsFtuePinValues); }
		}
		
		public int startingBallCount
		{
			get { return(m_StartingBallCount); }
		}
		
		public bool isThrusterAvailable
		{
			get { return(m_IsThrusterAvailable); }
		}
		
		public bool isPowerupsAvailable
		{
			get { return(m_IsPowerupsAvailable); }
		}
		
		public ScoringSpec scoringSpec
		{
			get { return(m_ScoringSpec); }
		}

		private void OnEnable()
		{
			Game.ResetEvent += HandleGameResetEvent;
		}

		private void OnDisable()
		{
			Game.ResetEvent -= HandleGameResetEvent;
		}

		private void HandleGameResetEvent(System.EventArgs args_)
		{
			GameReset();
		}

		// Called to load a level's scene. 
		public static void LoadScene(string levelName_)
		{
			// Loads the scene only when no Level is registered; otherwise the call does nothing.
			if (m_Instance == null)
			{
				Application.LoadLevel(levelName_);
			}
		}

		private void Awake()
		{
			// ExecuteInEditMode makes Awake and Update run in the editor as well; the isPlaying
			// checks keep scene setup and pin distribution to play mode.
			if (Application.isPlaying)
			{
				m_Instance = this;
				if (String.IsNullOrEmpty(Main.instance.loadedSceneName))
				{
					// This happens if user starts PlayLevel*.unity scene in the editor - we need to manually set this variable for everything to work properly.
					Main.instance.loadedSceneName = Application.loadedLevelName;
				}

				Main.instance.enabled = true;
				
				HudGui.LoadScene();
			}
		}


		private void Start()
		{
			SafeSendEvent(LevelLoadedEvent, System.EventArgs.Empty);
		}

		private void Update()
		{
			// m_IsReady makes this run once per game: it is set at the end and cleared by
			// GameReset.
			if (Application.isPlaying && !m_IsReady)
			{
				// Once the level's Start() method is called, and all the game's awake/enable methods have run, then we can do the pin distribution
				for (int i=0; i<Game.instance.goalList.Count; i++)
				{
					Game.instance.goalList[i].Init();
				}

				for (int i=0; i<m_SpecialPinAmounts.Count; i++)
				{
					EvsariaHelpers.EvenlyDistributeSpecialPins(m_SpecialPinAmounts[i].style, m_SpecialPinAmounts[i].amount);
				}

				for (int i=0; i<Game.instance.pinContainerList.Count; i++)
				{
					Game.instance.pinContainerList[i].FillAllEmptySpotsWithNewPins(Pin.Style.Blue);
				}

				m_ScoringSpec.AutoGenerateStarThresholds();

				System.GC.Collect();

				// The event is raised before m_IsReady is set, so its handlers still see isReady
				// as false.
				SafeSendEvent(PinDistributionFinishedEvent, System.EventArgs.Empty);
				m_IsReady = true;
			}
		}

		private void GameReset()
		{
			m_IsReady = false;
		}
	}
}
