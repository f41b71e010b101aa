/*
 * Root of the in-game HUD scene, exposed as a static singleton. LoadScene adds the HudGui scene
 * when no instance exists; Awake records the instance, activates each HUD, tutorial, friend bar,
 * coin, store and settings panel, then asks Level to load the scene named in m_DebugLevelName.
 * Start frees unused memory, makes the GUI camera draw over the game, marks the HUD ready, adds
 * the pin-values tutorial when the level asks for it and finally raises LoadingCompleteEvent.
 */
using UnityEngine;

using System;


namespace Evsaria
{
	public class HudGui : MonoBehaviour
	{
		/// <summary>
		/// Handlers receive only the args, with no sender.
		/// </summary>
		public delegate void HudGuiEventHandler<T>(T args_);
		/// <summary>
		/// Static, so listeners can subscribe before the HUD exists; raised at the end of Start
		/// with EventArgs.Empty.
		/// </summary>
		public static event HudGuiEventHandler<EventArgs> LoadingCompleteEvent;
		/// <summary>
		/// Set in Awake; because UnityEngine.Object equality treats a destroyed component as null,
		/// isInstanceValid turns false once this HUD is destroyed.
		/// </summary>
		private static HudGui	m_Instance;
		public static HudGui instance	{ get { return m_Instance; } }
		public static bool isInstanceValid	{ get { return m_Instance != null; } }

		/// <summary>
		/// False until Start has finished its setup.
		/// </summary>
		private bool			m_IsReady;
		public bool isReady	{ get { return m_IsReady; } }


		[SerializeField]
		private UICamera		m_GuiCamera;

		[SerializeField]
		private HudGuiMission        m_HudGuiMission;
		[SerializeField]
		private HudGuiScoring        m_HudGuiScoring;
		[SerializeField]
		private HudGuiBalls          m_HudGuiBalls;
		[SerializeField]
		private HudGuiThruster		 m_HudGuiThruster;
		[SerializeField]
		private HudGuiPowerups		 m_HudGuiPowerups;
		[SerializeField]
		private HudGuiLevel          m_HudGuiLevel;
		[SerializeField]
		private HudGuiPause			 m_HudGuiPause;
		[SerializeField]
		private HudGuiCameraPan      m_HudGuiCameraPan;
		[SerializeField]
		private HudGuiGameOver		 m_HudGuiGameOver;

		[SerializeField]
		private GameObject           m_FriendBarOrigin;
		[SerializeField]
		private UniversalGuiFriendBar  m_UniversalGuiFriendBar;

		[SerializeField]
		private HudGuiFtueSlingshot  m_HudGuiFtueSlingshot;
		[SerializeField]
		private HudGuiFtueThruster   m_HudGuiFtueThrusterEither;
		[SerializeField]
		private HudGuiFtueSpinFlinger m_HudGuiFtueSpinFlinger;
		[SerializeField]
		private HudGuiFtueCollectorBuckets m_HudGuiFtueCollectorBuckets;
		[SerializeField]
		private HudGuiFtueScoring	m_HudGuiFtueScoring;
		[SerializeField]
		private HudGuiFtueMultiplierTimedOut m_HudGuiFtueMultiplierTimedOut;
		[SerializeField]
		private HudGuiFtueMultiplierSuspended m_HudGuiFtueMultiplierSuspended;
		[SerializeField]
		private HudGuiFtueThrusterMeter		m_HudGuiFtueThrusterMeter;

		[SerializeField]
		private UniversalGuiCoins	m_UniversalGuiCoins;
		[SerializeField]
		private UniversalGuiCoinStore m_UniversalGuiCoinStore;
		[SerializeField]
		private UniversalGuiSettings m_UniversalGuiSettings;

		[SerializeField]
		private GameObject		m_PrefabHudGuiFtuePinValues;

		[SerializeField]
		private string			m_DebugLevelName;
		public string debugLevelName { get { return m_DebugLevelName; } }

        public HudGuiFtueCollectorBuckets hudGuiFtueCollectorBuckets { get { return m_HudGuiFtueCollectorBuckets; } }
		public HudGuiFtueScoring hudGuiFtueScoring { get { return m_HudGuiFtueScoring; } }


		/// <summary>
		/// An event with no subscribers is null, so it is checked before invoking.
		/// </summary>
		protected void SafeSendEvent<T>(HudGuiEventHandler<T> event_, T args_)
		{ if ( event_ != null ) { event_(args_); } }

		/// <summary>
		/// Additive and asynchronous, so the current scene stays loaded and the HUD arrives on a
		/// later frame; m_Instance stays null until its Awake runs.
		/// </summary>
		public static void LoadScene()
		{
			if (m_Instance == null)
			{ Application.LoadLevelAdditiveAsync("HudGui"); }
		}

		/// <summary>
		/// If a panel was saved inactive, activating it here runs its Awake and OnEnable as the HUD
		/// comes up.
		/// </summary>
		void Awake()
		{
			m_Instance = this;

			// MISSION UI
			m_HudGuiMission.gameObject.SetActive(true);

			// SCORING UI
			m_HudGuiScoring.gameObject.SetActive(true);

			// BALLS UI
			m_HudGuiBalls.gameObject.SetActive(true);

			// THRUSTER UI
			m_HudGuiThruster.gameObject.SetActive(true);

			// POWERUPS UI
			m_HudGuiPowerups.gameObject.SetActive(true);

			// LEVEL UI
			m_HudGuiLevel.gameObject.SetActive(true);

			//PAUSE MENU
			m_HudGuiPause.gameObject.SetActive(true);

			//CAMERA PANNING
			m_HudGuiCameraPan.gameObject.SetActive(true);

			//GAMEOVER UI
			m_HudGuiGameOver.gameObject.SetActive(true);

			// FTUEs
			m_HudGuiFtueSlingshot.gameObject.SetActive(true);
			m_HudGuiFtueThrusterEither.gameObject.SetActive(true);
			m_HudGuiFtueSpinFlinger.gameObject.SetActive(true);
			m_HudGuiFtueCollectorBuckets.gameObject.SetActive(true);
			m_HudGuiFtueScoring.gameObject.SetActive(true);
			m_HudGuiFtueMultiplierTimedOut.gameObject.SetActive(true);
			m_HudGuiFtueMultiplierSuspended.gameObject.SetActive(true);
			m_HudGuiFtueThrusterMeter.gameObject.SetActive(true);

			// FRIEND BAR UI
			m_FriendBarOrigin.SetActive(true);
			m_UniversalGuiFriendBar.gameObject.SetActive(true);

			// Coins UI
			m_UniversalGuiCoins.gameObject.SetActive(true);

			// CoinStore UI
			m_UniversalGuiCoinStore.gameObject.SetActive(true);

			// Settings UI
			m_UniversalGuiSettings.gameObject.SetActive(true);

			// The level scene is requested only after every panel is active, using the name saved
			// in the serialized field.
			Level.LoadScene(m_DebugLevelName);
		}


		void Start()
		{
			// Frees assets no longer referenced and runs a garbage collection once loading is
			// done.
			Resources.UnloadUnusedAssets();
			System.GC.Collect();

			// Depth-only clearing keeps what earlier cameras rendered, so the HUD appears on top
			// of the game view.
			m_GuiCamera.camera.clearFlags = CameraClearFlags.Depth;

			// Marked ready before the event fires so listeners already see isReady as true.
			m_IsReady = true;

			// Reads Level.instance, so it relies on the level requested in Awake having set its
			// instance by now.
			if (Level.instance.isFtuePinValues)
			{
				HudGuiFtuePinValues.Create(m_PrefabHudGuiFtuePinValues, transform);
			}

			// loading is complete, so let everybody who needs to know, know
			SafeSendEvent<EventArgs>(LoadingCompleteEvent, EventArgs.Empty);
		}
	}
}
