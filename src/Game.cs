/*
 * Runs one pinball level as a singleton MonoBehaviour. ChangeState moves through loading, mission
 * screen, intro pan, board play, pause, out-of-balls and game over, and announces each step
 * through static events that HUD and other scripts listen to. Handlers wired in OnEnable turn HUD,
 * ball, bucket, pin and scoring events into state changes, ball spawns and tutorial prompts. The
 * class keeps the ball reserve, the board timer, per-game counters and a registry of toys, pin
 * containers and goals that other scripts query. At game over, quit or restart it writes
 * progression, grants exit rewards, sends analytics and raises GameFinishedEvent to leave the
 * level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Lanviria;
using Evsaria;

//==============================================================================
// Game
//==============================================================================
public class Game : MonoBehaviour
{
	//==========================================================================
	// instances
	//==========================================================================
	private static Game m_Instance = null;
	/// <summary>
	/// Prefix for this class's error log messages.
	/// </summary>
	private static readonly string TAG = typeof(Game).Name;

	//==========================================================================
	// enums
	//==========================================================================
	public enum ControlState
	{
		Default,					// FlipperLeft flips LeftFlipper, FlipperRight flips RightFlipper
		Captured,					// FlipperLeft flips ball clockwise, FlipperRight flips ball counterclockwise
	}

	/// <summary>
	/// Picks which analytics fields SendGameOverAnalytics fills: Completed sends the full set of
	/// game stats, while Quit and Restart send only the reason.
	/// </summary>
	public enum GameOverReason
	{
		Completed,
		Quit,
		Restart,
	}

	/// <summary>
	/// ChangeState runs side effects on entering each value. None is the value before Start moves
	/// the game into Loading.
	/// </summary>
	public enum State
	{
		None						= 0,
		Loading						= 1,
		LoadingFinished				= 2,
		ShowingMission				= 3,
		ShowingIntroPan				= 4,
		ShowingBoardStarted			= 5,
		ShowingBoard				= 6,
		ShowingPause				= 7,
		ShowingQuit					= 8,
		ShowingOutOfBalls			= 9,
		ShowingGameOverStarted		= 10,
		ShowingGameOver				= 11,
	}

	//==========================================================================
	// data
	//==========================================================================

	// members
	private Ball m_Ball = null;
	/// <summary>
	/// Raised by RegisterToy and lowered by UnregisterToy for pins of a collectable style. Together
	/// with m_NumPinsCollected it gives the pins_left analytics value.
	/// </summary>
	private int m_NumAllCollectablePins = 0;
	/// <summary>
	/// Counted once per PinCollectEvent, cleared by GameReset, and added to the lifetime pin total
	/// in UpdateBookeeping.
	/// </summary>
	private int m_NumPinsCollected = 0;
	/// <summary>
	/// Assigned only inside ChangeState, so every transition goes through its entry side effects.
	/// </summary>
	private State m_State = State.None;
	private ControlState m_ControlState = ControlState.Default;
	private GameCamera m_GameCamera = null;
	private ScoringSystem m_ScoringSystem = null;
	/// <summary>
	/// Balls held in reserve, not counting the one on the board. SpawnBall takes one from here
	/// before asking for a new ball.
	/// </summary>
	private int m_RemainingBallCount = 0;
	/// <summary>
	/// Seconds of play, added in Update only while in ShowingBoard. It uses scaled delta time, so
	/// it does not advance while Time.timeScale is 0.
	/// </summary>
	private float m_BoardTimer = 0.0f;
	/// <summary>
	/// Update recomputes this every ShowingBoard frame from the ball's captured, slingshot and
	/// teleport status.
	/// </summary>
	private bool m_IsBoardTimerPaused = false;
	/// <summary>
	/// Becomes true only when a game-ender bucket scores. It drives the success flag sent to
	/// progression, reward granting, the leaderboard and analytics.
	/// </summary>
	private bool m_IsLevelCompletedSuccess = false;
	/// <summary>
	/// This and the next three flags are per-game tutorial flags. The matching explain events keep
	/// firing until a finished-explaining handler sets the flag, and GameReset clears all four.
	/// </summary>
	private bool m_HasExplainedScoring = false;
	private bool m_HasExplainedMultiplierTimedOut = false;
	private bool m_HasExplainedMultiplierSuspended = false;
	private bool m_HasExplainedPinValues = false;
	/// <summary>
	/// Round pins are kept here instead of in the dictionary. GetToyList, RegisterToy and
	/// UnregisterToy all route the PinRound type to this list.
	/// </summary>
	private List<Toy> m_RegisteredRoundPins = new List<Toy>();
	/// <summary>
	/// Keyed by the type a toy was registered under, which can differ from the toy's runtime type.
	/// </summary>
	private Dictionary<Type, List<Toy>> m_RegisteredToyDictionary = new Dictionary<Type, List<Toy>>();
	private List<PinContainer> m_PinContainerList = new List<PinContainer>();
	private List<Goal> m_GoalList = new List<Goal>();

	// exposed to editor (see Prefab/Game)
	[SerializeField] string m_SfxScoringMultiplierReset = null;
	/// <summary>
	/// These three delays have no SerializeField, so Unity does not serialize them and their values
	/// come from these initializers.
	/// </summary>
	private float m_BallSpawnDelayShort = 0.5f;		// how long to wait before spawning the ball right after a ball death
	private float m_BallSpawnDelayLong = 2.0f;		// how long to wait before spawning the ball right after a ball was placed in a collector bucket
	private float m_GameOverDelay = 3.25f;			// how long to wait before transition to game over, after the game is over
	[SerializeField] private int m_PinBreakSfxQuantityInTier = 10;	// How many pin-break sfx to play before going up a tier (see PinBreakSfx() in AudioState)

	// game over book keeping
	private int m_NumDeaths = 0;
	/// <summary>
	/// Also raised by HandleBallThrusterUsedEvent. This and the two counters below have public
	/// setters so other scripts can add to them, and GameReset zeroes all three.
	/// </summary>
	private int m_NumThrustersUsed = 0;
	private int m_NumBallModifierFireUsed = 0;
	private int m_NumBallModifierTeleportUsed = 0;

	// used to send to music controller (see Journey)
	private float m_MusicFadeOutDuration = 0.4f;

	// rewards
	private CollectorBucket m_ExitCollector = null;
	/// <summary>
	/// One reward list per exit, five in all, filled by PopulateExitRewards in Start. A collector's
	/// 1-based exitIndex maps to slot exitIndex - 1. The 5 is only the initial capacity.
	/// </summary>
	private List<List<ExitReward>> m_ExitRewards = new List<List<ExitReward>>(5);
	/// <summary>
	/// These reward prefabs are exposed through getters for other scripts; this class does not
	/// instantiate them.
	/// </summary>
	[SerializeField] private GameObject m_PrefabExitRewardEnergy = null;
	[SerializeField] private GameObject m_PrefabExitRewardCoin = null;
	[SerializeField] private GameObject m_PrefabExitRewardFire = null;
	[SerializeField] private GameObject m_PrefabExitRewardTeleport = null;
	[SerializeField] private GameObject m_PrefabExitRewardVacuum = null;

	//==========================================================================
	// events
	//==========================================================================

	// event definition
	public delegate void GameEventHandler<T>(T args_);

	// actual events
	public static event GameEventHandler<EventArgs> LoadingFinishedEvent;
	public static event GameEventHandler<EventArgs> ShowingMissionEvent;
	public static event GameEventHandler<EventArgs> ShowingIntroPanEvent;
	public static event GameEventHandler<EventArgs> ShowingBoardStartedEvent;
	public static event GameEventHandler<EventArgs> ShowingBoardEvent;
	public static event GameEventHandler<EventArgs> ShowingPauseEvent;
	public static event GameEventHandler<EventArgs> ShowingOutOfBallsEvent;
	public static event GameEventHandler<EventArgs> ShowingGameOverStartedEvent;
	/// <summary>
	/// Carries m_IsLevelCompletedSuccess, so listeners can tell a win from a loss.
	/// </summary>
	public static event GameEventHandler<EventArgsBool> ShowingGameOverEvent;
	public static event GameEventHandler<EventArgs> GainBallEvent;
	public static event GameEventHandler<EventArgs> ExpendBallEvent;
	/// <summary>
	/// Carries the collector bucket's GameObject that awarded the extra ball.
	/// </summary>
	public static event GameEventHandler<EventArgsGob> FreeBallEvent;
	public static event GameEventHandler<EventArgs> ResetEvent;
	/// <summary>
	/// Carries the spawn delay in seconds. No Ball is created in this class; listeners to this
	/// event do the spawning.
	/// </summary>
	public static event GameEventHandler<EventArgsFloat> RequestingSpawnBallEvent;
	/// <summary>
	/// Forwards the goal style integer received from GoalCollectPins.
	/// </summary>
	public static event GameEventHandler<EventArgsInt> ExplainCollectorBucketsEvent;
	public static event GameEventHandler<EventArgs> ExplainScoringEvent;
	public static event GameEventHandler<EventArgs> ExplainMultiplierTimedOutEvent;
	public static event GameEventHandler<EventArgs> ExplainMultiplierSuspendedEvent;
	public static event GameEventHandler<EventArgs> ExplainPinValuesEvent;
	public static event GameEventHandler<EventArgs> ExplainThrusterMeterEvent;
	public static event GameEventHandler<EventArgs> PopulatedExitRewardsEvent;
	/// <summary>
	/// Carries how the journey map should respond: stay, restart or move on.
	/// </summary>
	public static event GameEventHandler<EventArgsReturnToJourneyStyle> GameFinishedEvent;

	//==========================================================================
	// properties
	//==========================================================================

	public static Game instance
	{
		// Creates the instance lazily. The first access instantiates the Game prefab from
		// Resources and caches its Game component, so Awake on that object runs during this
		// getter.
		get
		{
			if (m_Instance == null)
			{
				GameObject gameObj = Instantiate(Resources.Load("Prefabs/Game")) as GameObject;
				m_Instance = gameObj.GetComponent<Game>();
			}

			return m_Instance;
		}
	}

	/// <summary>
	/// Lets callers test for an existing instance without triggering the prefab creation in the
	/// instance getter.
	/// </summary>
	public static bool isInstanceValid
	{
		get { return m_Instance != null; }
	}

	public State state
	{
		get { return m_State; }
	}

	public ControlState controlState
	{
		get { return m_ControlState; }
	}

	public Ball ball
	{
		get { return m_Ball; }
		set { m_Ball = value; }
	}
	
	/// <summary>
	/// True when there is a ball and it is either free or held by a toy flagged as a camera
	/// tracker. Returns false when there is no ball.
	/// </summary>
	public bool isCameraBallTrackingEnabled
	{
		get
		{
			if (m_Ball != null)
			{
				// make sure the ball is focussable
				if (!m_Ball.isCaptured || m_Ball.capturerToy.isCameraTracker)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Flippers work only during ShowingBoard and only while the ball is not captured. They are off
	/// during pause, out-of-balls and game over.
	/// </summary>
	public bool isFlippersEnabled
	{
		get
		{
			if ((m_Ball != null && m_Ball.isCaptured) || m_State != State.ShowingBoard)
			{
				return false;
			}
			return true;
		}
	}

	public GameCamera gameCamera
	{
		get { return m_GameCamera; }
	}

	public ScoringSystem scoringSystem
	{
		get { return m_ScoringSystem; }
	}

	public int remainingBallsCount
	{
		get { return m_RemainingBallCount; }
	}

	public List<PinContainer> pinContainerList
	{
		get { return m_PinContainerList; }
	}

	public List<Goal> goalList
	{
		get { return m_GoalList; }
	}

	/// <summary>
	/// Covers both game-over states. HandleCollectPinsGoalMetEvent uses this to suppress the
	/// collector bucket prompt once the game is ending.
	/// </summary>
	public bool isGameOver
	{
		get { return m_State == State.ShowingGameOverStarted || m_State == State.ShowingGameOver; }
	}

	public bool isPlaying
	{
		get { return m_State == State.ShowingBoard; }
	}

	public float boardTimer
	{
		get { return m_BoardTimer; }
	}

	public bool isBoardTimerPaused
	{
		get { return m_IsBoardTimerPaused; }
	}

	public int numAllCollectablePins
	{
		get { return m_NumAllCollectablePins; }
	}

	public int pinBreakSfxQuantityInTier
	{
		get { return m_PinBreakSfxQuantityInTier; }
	}

	public string sfxScoringMultiplierReset
	{
		get { return m_SfxScoringMultiplierReset; }
	}

	public int numThrustersUsed
	{
		get { return m_NumThrustersUsed; }
		set { m_NumThrustersUsed = value; }
	}

	public int numBallModifierFireUsed
	{
		get { return m_NumBallModifierFireUsed; }
		set { m_NumBallModifierFireUsed = value; }
	}

	public int numBallModifierTeleportUsed
	{
		get { return m_NumBallModifierTeleportUsed; }
		set { m_NumBallModifierTeleportUsed = value; }
	}

	public float musicFadeOutDuration
	{
		get { return m_MusicFadeOutDuration; }
	}

	public CollectorBucket exitCollector
	{
		get { return m_ExitCollector; }
	}

	/// <summary>
	/// Returns the live list, so callers see and can change the same lists this class reads in
	/// GetObtainedExitRewards.
	/// </summary>
	public List<List<ExitReward>> exitRewards
	{
		get { return m_ExitRewards; }
	}

	public GameObject prefabExitRewardEnergy
	{
		get { return m_PrefabExitRewardEnergy; }
	}

	public GameObject prefabExitRewardCoin
	{
		get { return m_PrefabExitRewardCoin; }
	}

	public GameObject prefabExitRewardFire
	{
		get { return m_PrefabExitRewardFire; }
	}

	public GameObject prefabExitRewardTeleport
	{
		get { return m_PrefabExitRewardTeleport; }
	}

	public GameObject prefabExitRewardVacuum
	{
		get { return m_PrefabExitRewardVacuum; }
	}

	//==========================================================================
	// functions
	//==========================================================================

	//--------------------------------------------------------------------------
	protected void SafeSendEvent<T>(GameEventHandler<T> event_, T args_)
	{
		if (null != event_)
		{
			// Subscribers run synchronously here, so their side effects happen before the caller's
			// next line.
			event_(args_);
		}
	}

	//--------------------------------------------------------------------------
	// MonoBehavior
	//--------------------------------------------------------------------------
	void OnEnable()
	{
		// Several sources share one handler. Pause and resume come from the pause menu, the
		// tutorial overlay and the powerups shop, and the debug reset uses the restart handler.
		Main.AppReturnFromBackgroundEvent				+= HandleAppReturnFromBackgroundEvent;
		
		HudGuiMission.PlayEvent							+= HandlePlayEvent;
		 
		GameCamera.IntroPanFinishedEvent				+= HandleIntroPanFinishedEvent;
		 
		HudGuiPause.PauseEvent							+= HandleHudPauseEvent;
		HudGuiPause.ResumeEvent							+= HandleHudResumeEvent;
		HudGuiPause.RestartEvent						+= HandleHudRestartEvent;
		HudGuiPause.QuitEvent							+= HandleHudQuitEvent;
		
		HudGuiFtue.PauseEvent							+= HandleHudPauseEvent;
		HudGuiFtue.ResumeEvent							+= HandleHudResumeEvent;

		HudGuiFtueScoring.FinishedExplainingScoringEvent += HandleFinishedExplainingScoringEvent;
		HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent += HandleFinishedExplainingMultiplierTimedOutEvent;
		HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent += HandleFinishedExplainingMultiplierSuspendedEvent;
		HudGuiFtuePinValues.FinishedExplainingPinValuesEvent += HandleFinishedExplainingPinValuesEvent;
		
		HudGuiGameOver.GoToJourneyEvent					+= HandleHudGameOverGoToJourneyEvent;
		HudGuiGameOver.GoToRestartEvent					+= HandleHudGameOverGoToRestartEvent;
		HudGuiGameOver.GoToNextLevelEvent				+= HandleHudGameOverGoToNextLevelEvent;
		
		Ball.DeathEvent									+= HandleBallDeathEvent;
		Ball.ThrusterUsedEvent							+= HandleBallThrusterUsedEvent;
		Ball.ThrusterEmptyEvent							+= HandleBallThrusterEmptyEvent;
		
		BallModifier.TriggeredEvent						+= HandleBallModifierTriggeredEvent;
		BallModifier.FinishedEvent						+= HandleBallModifierFinishedEvent;
		
		Main.DebugResetEvent							+= HandleHudRestartEvent;
		Main.DebugGameOverEvent							+= HandleGameOverEvent;
		
		HudGuiPowerups.NeedMorePowerupsEvent			+= HandleHudPauseEvent;
		HudGuiPowerups.CanceledNeedMorePowerupsEvent	+= HandleHudResumeEvent;
		HudGuiPowerups.PurchasedMorePowerupsEvent		+= HandleHudResumeEvent;
		
		HudGuiBalls.CanceledNeedMoreBallsEvent			+= HandleHudGuiBallsCanceledNeedMoreBallsEvent;
		HudGuiBalls.PurchasedMoreBallsEvent				+= HandleHudGuiBallsPurchasedMoreBallsEvent;
		
		Pin.PinCollectEvent								+= HandlePinCollectEvent;
		CollectorBucket.CollectorBucketCollectedBallEvent	+= HandleCollectorBucketCollectedBallEvent;
		CollectorBucket.CollectorBucketScoredEvent      += HandleCollectorBucketScoredEvent;
		 
		GoalCollectPins.CollectPinsGoalMetEvent			+= HandleCollectPinsGoalMetEvent;
		 
		ScoringSystem.MultiplierDecayEvent				+= HandleMultiplierDecayEvent;
		ScoringSystem.MultiplierSuspendedEvent			+= HandleMultiplierSuspendedEvent;
	}

        //--------------------------------------------------------------------------
	void OnDisable()
	{
		Main.AppReturnFromBackgroundEvent				-= HandleAppReturnFromBackgroundEvent;
		
		HudGuiMission.PlayEvent							-= HandlePlayEvent;
		
		GameCamera.IntroPanFinishedEvent				-= HandleIntroPanFinishedEvent;
		 
		HudGuiPause.PauseEvent							-= HandleHudPauseEvent;
		HudGuiPause.ResumeEvent							-= HandleHudResumeEvent;
		HudGuiPause.RestartEvent						-= HandleHudRestartEvent;
		HudGuiPause.QuitEvent							-= HandleHudQuitEvent;
		
		HudGuiFtue.PauseEvent							-= HandleHudPauseEvent;
		HudGuiFtue.ResumeEvent							-= HandleHudResumeEvent;

		HudGuiFtueScoring.FinishedExplainingScoringEvent -= HandleFinishedExplainingScoringEvent;
		HudGuiFtueMultiplierTimedOut.FinishedExplainingMultiplierTimedOutEvent -= HandleFinishedExplainingMultiplierTimedOutEvent;
		HudGuiFtueMultiplierSuspended.FinishedExplainingMultiplierSuspendedEvent -= HandleFinishedExplainingMultiplierSuspendedEvent;
		HudGuiFtuePinValues.FinishedExplainingPinValuesEvent -= HandleFinishedExplainingPinValuesEvent;

		HudGuiGameOver.GoToJourneyEvent					-= HandleHudGameOverGoToJourneyEvent;
		HudGuiGameOver.GoToRestartEvent					-= HandleHudGameOverGoToRestartEvent;
		HudGuiGameOver.GoToNextLevelEvent				-= HandleHudGameOverGoToNextLevelEvent;
		
		Ball.DeathEvent									-= HandleBallDeathEvent;
		Ball.ThrusterUsedEvent							-= HandleBallThrusterUsedEvent;
		Ball.ThrusterEmptyEvent							-= HandleBallThrusterEmptyEvent;
		
		BallModifier.TriggeredEvent						-= HandleBallModifierTriggeredEvent;
		BallModifier.FinishedEvent						-= HandleBallModifierFinishedEvent;
		
		Main.DebugResetEvent							-= HandleHudRestartEvent;
		Main.DebugGameOverEvent							-= HandleGameOverEvent;

		HudGuiPowerups.NeedMorePowerupsEvent			-= HandleHudPauseEvent;
		HudGuiPowerups.CanceledNeedMorePowerupsEvent	-= HandleHudResumeEvent;
		HudGuiPowerups.PurchasedMorePowerupsEvent		-= HandleHudResumeEvent;

		HudGuiBalls.CanceledNeedMoreBallsEvent			-= HandleHudGuiBallsCanceledNeedMoreBallsEvent;
		HudGuiBalls.PurchasedMoreBallsEvent				-= HandleHudGuiBallsPurchasedMoreBallsEvent;
		
		Pin.PinCollectEvent								-= HandlePinCollectEvent;
		CollectorBucket.CollectorBucketCollectedBallEvent	-= HandleCollectorBucketCollectedBallEvent;
		CollectorBucket.CollectorBucketScoredEvent      -= HandleCollectorBucketScoredEvent;

		GoalCollectPins.CollectPinsGoalMetEvent			-= HandleCollectPinsGoalMetEvent;
		 									
		ScoringSystem.MultiplierDecayEvent				-= HandleMultiplierDecayEvent;
		ScoringSystem.MultiplierSuspendedEvent			-= HandleMultiplierSuspendedEvent;
	}

	//--------------------------------------------------------------------------
	// event handlers
	//--------------------------------------------------------------------------

	//--------------------------------------------------------------------------
	private void HandleAppReturnFromBackgroundEvent(EventArgs args_)
	{
	}

	//--------------------------------------------------------------------------
	private void HandlePlayEvent(EventArgs args_)
	{
		ChangeState(State.ShowingIntroPan);
	}
	
	//--------------------------------------------------------------------------
	private void HandleIntroPanFinishedEvent(EventArgs args_)
	{
		ChangeState(State.ShowingBoardStarted);
	}

	//--------------------------------------------------------------------------
	private void HandleHudPauseEvent(EventArgs args_)
	{
		ChangeState(State.ShowingPause);
	}

	//--------------------------------------------------------------------------
	private void HandleHudResumeEvent(EventArgs args_)
	{
		ChangeState(State.ShowingBoard);
	}

	//--------------------------------------------------------------------------
	private void HandleHudQuitEvent(EventArgs args_)
	{
		
			// If a logged-in player quits with a score of 0, one energy is refunded.
			if (Main.instance.user.isFullyLoggedIn && m_ScoringSystem.score == 0)
			{
				// added 1 energy back in, since they quit before scoring.
				Main.instance.user.inventory.AddInventoryItem("energy", 1);
			}
			// Freezes the board while the journey map takes over. This does not change m_State.
			Pause(true);
			// Bookkeeping runs before analytics. m_IsLevelCompletedSuccess is false here unless a
			// game-ender bucket has already scored.
			UpdateBookeeping();
			SendGameOverAnalytics(GameOverReason.Quit);
			// Must stop the BACKGROUND_MUSIC when quit because Journey node starts up different music channel
			AudioController.StopMusic();
			SafeSendEvent<EventArgsReturnToJourneyStyle>(GameFinishedEvent, new EventArgsReturnToJourneyStyle(Main.ReturnToJourneyStyle.Stay));
		}

	//--------------------------------------------------------------------------
	private void HandleHudRestartEvent(EventArgs args_)
	{
		
			// The whole restart path runs only for a logged-in user; otherwise the event has no
			// effect. The restart itself is requested through the Restart return style, not by
			// calling GameReset.
			if (Main.instance.user.isFullyLoggedIn)
			{
				if (m_ScoringSystem.score == 0)
				{
					// added 1 energy back in, since they quit before scoring.
					Main.instance.user.inventory.AddInventoryItem("energy", 1);
				}
				UpdateBookeeping();
				SendGameOverAnalytics(GameOverReason.Restart);
				// Must stop the BACKGROUND_MUSIC when quit because Journey node starts up different music channel
				AudioController.StopMusic();
				SafeSendEvent<EventArgsReturnToJourneyStyle>(GameFinishedEvent, new EventArgsReturnToJourneyStyle(Main.ReturnToJourneyStyle.Restart));
			}
		}

	//--------------------------------------------------------------------------
	private void HandleHudGameOverGoToJourneyEvent(EventArgs args_)
	{
		// Must stop the BACKGROUND_MUSIC when quit because Journey node starts up different music channel
		AudioController.StopMusic();
		SafeSendEvent<EventArgsReturnToJourneyStyle>(GameFinishedEvent, new EventArgsReturnToJourneyStyle(Main.ReturnToJourneyStyle.Stay));
	}

	//--------------------------------------------------------------------------
	private void HandleHudGameOverGoToRestartEvent(EventArgs args_)
	{
			// Like the pause-menu restart, this does nothing unless the user is fully logged in.
			if (Main.instance.user.isFullyLoggedIn)
			{
				// Must stop the BACKGROUND_MUSIC when quit because Journey node starts up different music channel
				AudioController.StopMusic();
				SafeSendEvent<EventArgsReturnToJourneyStyle>(GameFinishedEvent, new EventArgsReturnToJourneyStyle(Main.ReturnToJourneyStyle.Restart));
			}
		}

	//--------------------------------------------------------------------------
	private void HandleHudGameOverGoToNextLevelEvent(EventArgs args_)
	{
		// Must stop the BACKGROUND_MUSIC when quit because Journey node starts up different music channel
		AudioController.StopMusic();
		// The journey map moves a bonus level on to the next bonus, and every other style on to
		// the next regular level.
		SafeSendEvent<EventArgsReturnToJourneyStyle>(GameFinishedEvent, new EventArgsReturnToJourneyStyle(
			Main.ReturnToJourneyStyle.Next));
	}
	
	//--------------------------------------------------------------------------
	private void HandleBallDeathEvent(EventArgsBall args_)
	{
		// Counts the death for analytics and turns off the music low-pass filter, since the ball's
		// KO state no longer applies.
		m_NumDeaths++;

		Main.instance.EnableMusicLowPassAudioFilter(false);
		
		DestroyBall(args_.ball);
		// The short delay applies here. If the reserve is empty, SpawnBall switches to
		// ShowingOutOfBalls instead of spawning.
		SpawnBall(m_BallSpawnDelayShort);
	}

	//--------------------------------------------------------------------------
	private void HandleBallThrusterUsedEvent(EventArgsBall args_)
	{
		m_NumThrustersUsed++;
	}
	
	//--------------------------------------------------------------------------
	private void HandleBallThrusterEmptyEvent(EventArgsBall args_)
	{
		// Shows the thruster meter tutorial once per user. The flag is stored in progression
		// before the event fires, and nothing happens until local progression is ready.
		User user = Main.instance.user;
        if (user.isFullyLoggedIn && user.progression.isLocalReady && !user.progression.hasExplainedThrusterMeter)
		{
            user.progression.SetHasExplainedThrusterMeter(true);
	        SafeSendEvent<EventArgs>(ExplainThrusterMeterEvent, EventArgs.Empty);
		}
	}

	//--------------------------------------------------------------------------
	private void HandleBallModifierTriggeredEvent(EventArgsBallModifier args_)
	{
		
	}
	
	//--------------------------------------------------------------------------
	private void HandleBallModifierFinishedEvent(EventArgsBallModifier args_)
	{
		
	}
	
	//--------------------------------------------------------------------------
	private void HandleGameOverEvent(EventArgs args_)
	{
		ChangeState(State.ShowingGameOverStarted);
	}

	//--------------------------------------------------------------------------
	private void HandleHudGuiBallsCanceledNeedMoreBallsEvent(EventArgs args_)
	{
		ChangeState(State.ShowingGameOverStarted);
	}

	//--------------------------------------------------------------------------
	private void HandleHudGuiBallsPurchasedMoreBallsEvent(EventArgs args_)
	{
		// Moves every purchased ball from inventory into the reserve, then spawns one at once.
		// Example: buying 3 balls with a reserve of 0 gives 3, and SpawnBall leaves 2 with one
		// ball on the board.
		int count = -1;
		if (Main.instance.user.inventory.TryGetInventoryItemQuantity("ball", out count))
		{			
			if (count > 0)
			{
				// Raises a single GainBallEvent for the whole batch.
				AdjustRemainingBallsCount(count);
				Main.instance.user.inventory.RemoveInventoryItem("ball", count);
				SpawnBall(0.0f);
			}
		}
		else
		{
			Helpers.LogError(TAG + ": HandleHudGuiBallsPurchasedMoreBallsEvent - couldn't get quantity of balls.");
		}
		
		// Runs whatever the inventory lookup returned, taking the game out of ShowingOutOfBalls
		// and unpausing through the ShowingBoard entry.
		ChangeState(State.ShowingBoard);
	}

	//--------------------------------------------------------------------------
	private void HandlePinCollectEvent(EventArgsPin args_)
	{
		// Counts the collected pin. When both tutorial flags are set on the level, the scoring
		// tutorial takes precedence over the pin values tutorial.
		m_NumPinsCollected++;

		// FTUE explaining
		if (Level.instance.isFtueScoring)
		{
			if(!m_HasExplainedScoring)
			{
				// Fires on every collected pin until HandleFinishedExplainingScoringEvent sets the
				// flag.
				SafeSendEvent<EventArgs>(ExplainScoringEvent, EventArgs.Empty);
			}
		}
		else if (Level.instance.isFtuePinValues)
		{
			if(!m_HasExplainedPinValues)
			{
				SafeSendEvent<EventArgs>(ExplainPinValuesEvent, EventArgs.Empty);
			}
		}
	}

	//--------------------------------------------------------------------------
	private void HandleCollectorBucketCollectedBallEvent(EventArgsBallCollectorBucket args_)
	{
		// Balls in a game-ender bucket are just destroyed here; ending the level is left to
		// HandleCollectorBucketScoredEvent.
		if (args_.collectorBucket.isGameEnder)
		{
			DestroyBall(args_.ball);
		}
		else
		{
			// check to make sure the captured ball is our current ball, otherwise destroy it.
			if (args_.ball == m_Ball)
			{
				//bonus to the remaining ball count.
				AdjustRemainingBallsCount(1);

				//let other scripts know a ball is being given to the player
				SafeSendEvent<EventArgsGob>(FreeBallEvent, new EventArgsGob(args_.collectorBucket.gameObject));

				DestroyBall(args_.ball);
				SpawnBall(m_BallSpawnDelayLong);
			}
			else
			{
				// Any other ball is removed with no bonus.
				DestroyBall(args_.ball);
			}
		}
	}
	
	//--------------------------------------------------------------------------
	// only acts when the game ender bucket is scored.
	public void HandleCollectorBucketScoredEvent(EventArgsBallCollectorBucket args_)
	{
		// Ignores ordinary buckets; only a game-ender bucket ends the level.
		if(args_.collectorBucket.isGameEnder)
		{
			// Stores the exit so GetObtainedExitRewards and UpdateBookeeping can read its
			// exitIndex and exitTier.
			m_ExitCollector = args_.collectorBucket;
			//this is for looking up the reward:  m_ExitRewards[with index of m_ExitCollector.exitTier][contents] 
			//is the item:  m_ExitRewards[index of m_ExitCollector.exitTier].
			
			m_IsLevelCompletedSuccess = true;
			// The success flag has to be set before this call, because entering
			// ShowingGameOverStarted runs bookkeeping and analytics that read it.
			ChangeState(State.ShowingGameOverStarted);
		}
	}

	//--------------------------------------------------------------------------
	protected void HandleCollectPinsGoalMetEvent(EventArgsInt args_)
	{
		// The collector bucket prompt fires only when the goal met is Green, and never once
		// game over has begun.
		if (Level.instance.isFtueCollectorBuckets && !isGameOver && args_.i == (int)GoalCollectPins.GoalPinStyle.Green)
		{
			// Fires only on tutorial collector-bucket levels, before game over, when the goal met
			// is the Green style.
			SafeSendEvent<EventArgsInt>(ExplainCollectorBucketsEvent, args_);
		}
	}

	//--------------------------------------------------------------------------
	private void HandleMultiplierDecayEvent(EventArgs args_)
	{
		// Two tutorial sources exist. Level-scripted tutorials check a per-game flag, while
		// dynamic ones check a flag stored in user progression.
		bool explain = false;
	    if (Level.instance.isFtueMultiplier)
	    {
	        if (!m_HasExplainedMultiplierTimedOut)
	        {
	            explain = true;
	        }
	    }
        else if (Level.instance.isDynamicFtueMultiplier)
	    {
	        if (!Main.instance.user.progression.hasExplainedMultiplierTimedOut)
	        {
	            explain = true;
	        }
	    }

	    if (explain)
	    {
	        // Fires on every decay until the HUD reports the explanation finished.
	        SafeSendEvent<EventArgs>(ExplainMultiplierTimedOutEvent, EventArgs.Empty);
	    }
	}
	
	
	//--------------------------------------------------------------------------
	private void HandleMultiplierSuspendedEvent(EventArgs args_)
	{
		// The suspended explanation is allowed only after the timed-out one, which enforces the
		// order: first timed out, then suspended.
		bool explain = false;
	    if (Level.instance.isFtueMultiplier)
	    {
	        if (m_HasExplainedMultiplierTimedOut && !m_HasExplainedMultiplierSuspended)
	        {
	            explain = true;
	        }
	    }
        else if (Level.instance.isDynamicFtueMultiplier)
	    {
	        if (Main.instance.user.progression.hasExplainedMultiplierTimedOut && !Main.instance.user.progression.hasExplainedMultiplierSuspended)
	        {
	            explain = true;
	        }
	    }

	    if (explain)
	    {
	        SafeSendEvent<EventArgs>(ExplainMultiplierSuspendedEvent, EventArgs.Empty);
	    }
	}

	//--------------------------------------------------------------------------
	private void HandleFinishedExplainingScoringEvent(EventArgs args_)
	{
		// Stops further ExplainScoringEvent sends for the rest of this game.
		m_HasExplainedScoring = true;
	}
	
	//--------------------------------------------------------------------------
	private void HandleFinishedExplainingMultiplierTimedOutEvent(EventArgs args_)
	{
	    // Sets both the per-game flag and the stored progression flag, so a later dynamic-tutorial
	    // level also skips this explanation.
	    m_HasExplainedMultiplierTimedOut = true;
		Main.instance.user.progression.SetHasExplainedMultiplierTimedOut(true);
	}
	
	//--------------------------------------------------------------------------
	private void HandleFinishedExplainingMultiplierSuspendedEvent(EventArgs args_)
	{
		// Like the timed-out handler, this records the flag both for this game and in progression.
		m_HasExplainedMultiplierSuspended = true;
		Main.instance.user.progression.SetHasExplainedMultiplierSuspended(true);
	}

	//--------------------------------------------------------------------------
	private void HandleFinishedExplainingPinValuesEvent(EventArgs args_)
	{
		// Stops further ExplainPinValuesEvent sends for the rest of this game.
		m_HasExplainedPinValues = true;
	}

	//--------------------------------------------------------------------------
	// Unity functions
	//--------------------------------------------------------------------------


	//--------------------------------------------------------------------------
	void Awake()
	{
		// Requires Camera.main to exist and carry a GameCamera component when the Game object
		// wakes.
		m_GameCamera = Camera.main.GetComponent<GameCamera>();
		// The scoring system is created on this same GameObject.
		m_ScoringSystem = ScoringSystem.Create(gameObject);
	}

	//--------------------------------------------------------------------------
	void Start()
	{
		// get the bonus balls (gifts, etc.)
		m_RemainingBallCount = Level.instance.startingBallCount;
		// Bonus balls are moved from inventory into the reserve. Example: a starting count of 3
		// plus 2 inventory balls gives 5, and those 2 are removed from inventory.
		int currBonusBallCount = -1;
		if (Main.instance.user.inventory.TryGetInventoryItemQuantity("ball", out currBonusBallCount))
		{
			if (currBonusBallCount > 0)
			{
				m_RemainingBallCount += currBonusBallCount;
				Main.instance.user.inventory.RemoveInventoryItem("ball", currBonusBallCount);
			}
		}
		
		// Rewards are set up before loading finishes, and PopulatedExitRewardsEvent tells
		// listeners they are ready.
		PopulateExitRewards();
		
		// Sets Time.timeScale back to 1 in case a previous scene left it at 0.
		Pause(false);

		// Update then polls every frame until the HUD and the level report ready.
		ChangeState(State.Loading);
	}

	//--------------------------------------------------------------------------
	void Update()
	{
		switch (m_State)
		{
			case State.Loading:
			{
				// The isInstanceValid checks come first, so the instance getters are only reached
				// once those objects exist.
				if (HudGui.isInstanceValid && HudGui.instance.isReady && Level.isInstanceValid && Level.instance.isReady)
				{
					ChangeState(State.LoadingFinished);
				}

				break;
			}

			case State.ShowingBoard:
			{
				// Cleared every frame, then set again by the checks below.
				m_IsBoardTimerPaused = false;

				if(m_Ball)
				{
					// Captured or slingshot time pauses the timer only when Main's
					// isPauseStringTimeoutOnCapture setting is on. Teleporting pauses it
					// regardless.
					if (m_Ball.isCaptured || m_Ball.isInSlingshotRange)
				    {                       
						// don't count the time while captured when configured to do so
				        if (Main.instance.isPauseStringTimeoutOnCapture == true)
						{
							m_IsBoardTimerPaused = true;
						}
				    }
					
					if (m_Ball.GetIsTeleporting() == true)
					{
						m_IsBoardTimerPaused = true;
					}
				}

				if (!m_IsBoardTimerPaused)
				{
					// Uses scaled time, so a paused game adds 0.
					m_BoardTimer = m_BoardTimer + Time.deltaTime;
				}
				break;
			}
		}
	}

	//--------------------------------------------------------------------------
	// functions - private
	//--------------------------------------------------------------------------

	//--------------------------------------------------------------------------
	// spawns a new current ball.  only called after a ball dies or is scored so no negative remaining balls.
	private void SpawnBall(float delay_)
	{
		// send a message to let everyone know a we are spawing a ball
		if (m_RemainingBallCount > 0)
		{
			ChangeControlState(ControlState.Default);
			
			AdjustRemainingBallsCount(-1);
			
			SafeSendEvent<EventArgsFloat>(RequestingSpawnBallEvent, new EventArgsFloat(delay_));
		}
		else
		{
			// no more remaining balls.  game over.
			m_IsLevelCompletedSuccess = false;
			// An empty reserve marks the level failed and opens ShowingOutOfBalls, which pauses
			// and waits for the ball shop's outcome.
			ChangeState(State.ShowingOutOfBalls);
		}
	}
	
	//--------------------------------------------------------------------------
	private void DestroyBall(Ball ball_)
	{
		// A null ball is ignored.
		if (ball_ != null)
		{
			//make sure we are no longer referencing a destroyed ball
			if (ball_ == m_Ball)
			{
				// Clearing m_Ball first means later checks do not see a ball whose destruction is
				// pending. Unity's Destroy takes effect at the end of the frame.
				m_Ball = null;
			}

			Destroy(ball_.gameObject);
		}
	}

	//--------------------------------------------------------------------------
	private void AdjustRemainingBallsCount(int countAdjustment_)
	{
		// The sign picks the event: a negative adjustment raises ExpendBallEvent, while zero or a
		// positive value raises GainBallEvent.
		m_RemainingBallCount += countAdjustment_;

		if (countAdjustment_ < 0)
		{
			SafeSendEvent<EventArgs>(ExpendBallEvent, EventArgs.Empty);
		}
        else
        {
            SafeSendEvent<EventArgs>(GainBallEvent, EventArgs.Empty);
        }
	}
	
	//--------------------------------------------------------------------------
	private void GameReset()
	{
		if (m_State == State.Loading && m_State == State.LoadingFinished)
		{
			return;
		}

        // Listeners get ResetEvent before any of this object's fields are reset.
        SafeSendEvent<EventArgs>(ResetEvent, EventArgs.Empty);
		Pause(false);
		Main.instance.EnableMusicLowPassAudioFilter(false);
		m_NumPinsCollected = 0;
		m_IsBoardTimerPaused = false;
		m_BoardTimer = 0.0f;
		DestroyBall(m_Ball);
		// Unlike Start, this does not add bonus balls from inventory.
		m_RemainingBallCount = Level.instance.startingBallCount;
		m_NumDeaths = 0;	
		m_NumThrustersUsed = 0;
		m_NumBallModifierFireUsed = 0;
		m_NumBallModifierTeleportUsed = 0;
		m_IsLevelCompletedSuccess = false;

		// reset the flags since we want the FTUE to trigger when a player replays a (game over) level
		m_HasExplainedScoring = false;
		m_HasExplainedMultiplierTimedOut = false;
		m_HasExplainedMultiplierSuspended = false;
		m_HasExplainedPinValues = false;

		ChangeControlState(ControlState.Default);
		// Returns to the mission screen, so play restarts through the intro pan. If the state is
		// already ShowingMission, nothing fires.
		ChangeState(State.ShowingMission);
	}

	//--------------------------------------------------------------------------
	// return true if changing state succeeded.
	private bool ChangeState(State state_)
	{
		// Asking for the current state does nothing and returns false. The state is assigned
		// before the switch, so listeners that read it see the new value.
		if (m_State != state_)
		{
			m_State = state_;
	
			switch (m_State)
			{
				// The mission screen follows after a 0.6 s coroutine. WaitForSeconds uses scaled
				// time.
				case State.LoadingFinished:
				{
					// send message
					SafeSendEvent<EventArgs>(LoadingFinishedEvent, EventArgs.Empty);
					
					// delay for a second so the mission animation in/out of game won't be so jarring
					StartCoroutine(DelayShowMission(0.6f));
					break;
				}
				
				case State.ShowingMission:
				{
					// show the mission ui	
					SafeSendEvent<EventArgs>(ShowingMissionEvent, EventArgs.Empty);
					break;
				}
				
				case State.ShowingIntroPan:
				{
					// start the intro pan
					SafeSendEvent<EventArgs>(ShowingIntroPanEvent, EventArgs.Empty);
					break;
				}
						
				// SpawnBall runs with zero delay before the event. The recursive call then moves
				// straight on to ShowingBoard, so this state lasts only for this call.
				case State.ShowingBoardStarted:
				{
					SpawnBall(0.0f);
					
					SafeSendEvent<EventArgs>(ShowingBoardStartedEvent, EventArgs.Empty);
					
					ChangeState(State.ShowingBoard);
					break;
				}
				
				case State.ShowingBoard:
				{
					// Unpauses whether play is starting, resuming or continuing after a ball
					// purchase.
					Pause(false);
					
					SafeSendEvent<EventArgs>(ShowingBoardEvent, EventArgs.Empty);
					break;
				}
							
				case State.ShowingPause:
				{
					// Freezes time and turns on the low-pass filter before the pause UI is shown.
					Pause(true);
					
					SafeSendEvent<EventArgs>(ShowingPauseEvent, EventArgs.Empty);
					break;
				}
				
				// only called when the ball is dead and there are no balls remaining.
				case State.ShowingOutOfBalls:
				{
					// Out of balls freezes time; the ball shop then resumes play or moves on to
					// ShowingGameOverStarted.
					Pause(true);
					
					SafeSendEvent<EventArgs>(ShowingOutOfBallsEvent, EventArgs.Empty);
					break;
				}
			
				case State.ShowingGameOverStarted:
				{
					// Unpausing matters here: DelayShowGameOver waits with scaled time and would
					// stall at a time scale of 0.
					Pause(false);
					
					// Final scores must be tallied before bookkeeping and analytics, which read
					// the final total, the pin score and the stars earned.
					m_ScoringSystem.TallyFinalScores();
					UpdateBookeeping();  //tell the progression file the results of the game plus tell the server to save the progression, level etc..
					SendGameOverAnalytics(GameOverReason.Completed);
					
					SafeSendEvent<EventArgs>(ShowingGameOverStartedEvent, EventArgs.Empty);
	
					// After m_GameOverDelay seconds (3.25 by default) the game moves to
					// ShowingGameOver.
					StartCoroutine(DelayShowGameOver(m_GameOverDelay));
					break;
				}
				
				case State.ShowingGameOver:
				{
					// Unpauses again in case time was frozen between the two game-over states.
					Pause(false);
					
					SafeSendEvent<EventArgsBool>(ShowingGameOverEvent, new EventArgsBool (m_IsLevelCompletedSuccess));
					break;
				}
			}
				
			return true;
		}
				
		return false;
	}
	
	//--------------------------------------------------------------------------
	// determines if it's time to update the level entry, score, starts, etc.
	private void UpdateBookeeping()
	{
		// Guests skip all of this, including rewards and the server sync.
		if(!Main.instance.user.isFullyLoggedIn)
		{
			return;
		}
		//extract the level or bonus index from the name like:  bonus5 or level17.
		int index = 0;
		// The level number comes from the journey node name. If no integer can be extracted,
		// nothing is recorded and no sync happens.
		if (Helpers.ExtractIntFromString(Main.instance.loadedJourneyNodeName, ref index))
		{
			// Score as a fraction of the maximum. Example: a final total of 4500 against a maximum
			// of 9000 gives 0.5.
			float score01 = (float)m_ScoringSystem.finalTotalScore / (float)Level.instance.scoringSpec.maxPossibleTotalScore;
			if (Level.instance.style == Level.Style.Standard)
			{
				// The exit tier is passed as -1 when no game-ender bucket scored.
				Main.instance.user.progression.UpdateLevelEntry(index, m_IsLevelCompletedSuccess, m_ScoringSystem.finalTotalScore, score01, m_ScoringSystem.numStarsEarned, m_BoardTimer, m_ExitCollector != null ? m_ExitCollector.exitTier : -1);
			}
			else if (Level.instance.style == Level.Style.Bonus)
			{
				Main.instance.user.progression.UpdateBonusEntry(index, m_IsLevelCompletedSuccess, m_ScoringSystem.finalTotalScore, score01, m_ScoringSystem.numStarsEarned, m_BoardTimer, m_ExitCollector != null ? m_ExitCollector.exitTier : -1);
		  	}
		  	else
		  	{
		  		Helpers.LogError(TAG + ": Undefined level style");
		  	}
			// The collected pin count is cast to uint for the lifetime total.
			Main.instance.user.progression.UpdateLifetimeNumPinsCollected((uint)m_NumPinsCollected);

			// Report rewards for victorious achievements
			if (m_IsLevelCompletedSuccess)
			{
				// Rewards for the exit the ball scored in are granted one by one before the server
				// sync.
				List<ExitReward> rewards = GetObtainedExitRewards();
				for (int i = 0; i < rewards.Count; ++i)
				{
					rewards[i].Grant();
				}
				
				//notify the leaderboard system that we have a new score.
				Main.instance.user.communityLeaderboardSystem.SetMyLeaderboardScore(Main.instance.loadedJourneyNodeName, m_ScoringSystem.finalTotalScore);
			}
			
			// this syncs everything like inventory, powerups, progression, unlocked items, ownable items
			Main.instance.user.userBaasShim.SyncWithServer();
		}
	}

    //--------------------------------------------------------------------------
	public List<ExitReward> GetObtainedExitRewards()
	{
		// Returns null unless the level succeeded and an exit collector was recorded.
		if (m_IsLevelCompletedSuccess && m_ExitRewards != null && m_ExitCollector != null)
		{
			// Example: exitIndex 3 reads slot 2, the middle exit whose reward PopulateExitRewards
			// picks at random.
			return m_ExitRewards[m_ExitCollector.exitIndex - 1]; // exitIndex starts with 1, index starts with 0
		}
		else
		{	
			return null;
		}
	}

	//--------------------------------------------------------------------------
	private void SendGameOverAnalytics(GameOverReason reason_)
	{
        // Nothing is sent for guests or for users excluded from analytics.
        if (!Main.instance.user.isFullyLoggedIn || Main.instance.user.IsExcludeFromAnalyticis()) return;
		
		Dictionary<string,string> parameters = new Dictionary<string,string>();
		
		switch (reason_)
		{
			case GameOverReason.Completed:
			{
					// Passes the final and maximum pin scores and 10 to Helpers.BucketizeInt; its
					// result goes out as pin_score_percent.
					int pinScorePercentBucket = Helpers.BucketizeInt(m_ScoringSystem.finalPinScore, Level.instance.scoringSpec.maxPossiblePinScore, 10);
				
				parameters["reason"] = m_IsLevelCompletedSuccess ? "succeeded" : "failed";
				parameters["pin_score_percent"] = pinScorePercentBucket.ToString();
				parameters["stars"] = m_ScoringSystem.numStarsEarned.ToString();
				parameters["end_multiplier"] = m_ScoringSystem.multiplier.ToString();
				// Example: 40 collectable pins with 32 collected gives 8.
				parameters["pins_left"] = (m_NumAllCollectablePins - m_NumPinsCollected).ToString();
				parameters["hang_time"] = m_BoardTimer.ToString();
				parameters["deaths"] = m_NumDeaths.ToString();
				parameters["thrusters_used"] = m_NumThrustersUsed.ToString();
				parameters["fire_used"] = m_NumBallModifierFireUsed.ToString();
				parameters["teleport_used"] = m_NumBallModifierTeleportUsed.ToString();
				break;
			}
			case GameOverReason.Quit:
			{
				parameters["reason"] = "quit";
				break;
			}
			case GameOverReason.Restart:
			{
				parameters["reason"] = "restart";
				break;
			}
		}
		
		// The event name is the journey node name with "_end" appended.
		FlurryAnalytics.logEventWithParameters(Main.instance.loadedJourneyNodeName + "_end", parameters, false);
	}

	//--------------------------------------------------------------------------
	public void RegisterToy(Toy toy_)
	{
		// Registers under the toy's runtime type. Use the two-argument overload to file it under
		// another type.
		RegisterToy(toy_, toy_.GetType());
	}

	//--------------------------------------------------------------------------
	// type_(first arg in dictionary) may not be of type of toy!
	public void RegisterToy(Toy toy_, Type type_)
	{
		if (toy_ == null)
		{
			// Logs the error, then carries on with the null toy.
			Helpers.LogError("Trying to register null toy");
		}
		
		// count the collectable pins
		if (typeof(Pin).IsAssignableFrom(type_) && Pin.GetIsCollectableStyle(((Pin)toy_).style))
		{
			m_NumAllCollectablePins++;
		}
		
		// The same toy registered twice is added, and counted, twice.
		if (type_ == typeof(PinRound))
		{
			m_RegisteredRoundPins.Add(toy_);
		}
		else
		{
			List<Toy> toyList = null;
			if (!m_RegisteredToyDictionary.TryGetValue(type_, out toyList))
			{
				toyList = new List<Toy>();
				
				// A type's list is created the first time a toy is registered under it.
				m_RegisteredToyDictionary.Add(type_, toyList);
			}
			toyList.Add(toy_);
		}
	}

	//--------------------------------------------------------------------------
	public void UnregisterToy(Toy toy_)
	{
		// Removes the toy under its runtime type, mirroring the one-argument RegisterToy.
		UnregisterToy(toy_, toy_.GetType());
	}
	
	//--------------------------------------------------------------------------
	// type_(first arg in dictionary) may not be of type of toy!
	public void UnregisterToy(Toy toy_, Type type_)
	{
		// count the collectable pins
		if (typeof(Pin).IsAssignableFrom(type_) && Pin.GetIsCollectableStyle(((Pin)toy_).style))
		{
			// Decrements whether or not this toy was ever registered, so registration and
			// unregistration need to be paired with the same type.
			m_NumAllCollectablePins--;
		}

		if (type_ == typeof(PinRound))
		{
			m_RegisteredRoundPins.Remove (toy_);
		}
		else
		{
			List<Toy> toyList = null;
			if (m_RegisteredToyDictionary.TryGetValue(type_, out toyList))
			{
				toyList.Remove(toy_);
			}
		}
	}

	//--------------------------------------------------------------------------
	public List<Toy> GetToyList(Type type_)
	{
		// Returns the live list, or null if nothing was ever registered under that type. Callers
		// need a null check.
		if (type_ == typeof(PinRound))
		{
			return m_RegisteredRoundPins;
		}

		List<Toy> toyList = null;
		m_RegisteredToyDictionary.TryGetValue(type_, out toyList);
		return toyList;
	}

	//--------------------------------------------------------------------------
	public List<Toy> GetPinList()
	{
		// Combines into a new list the toys registered exactly as PinRound or PinBlock, round pins
		// first.
		List<Toy> roundPinList = instance.GetToyList(typeof(PinRound));
		List<Toy> blockPinList = instance.GetToyList(typeof(PinBlock));
		
		int size = (roundPinList == null ? 0 : roundPinList.Count) + 
			  	   (blockPinList == null ? 0 : blockPinList.Count);
		
		List<Toy> pinList = new List<Toy>(size);
		if (roundPinList != null)
		{
			pinList.AddRange(roundPinList);
		}
		if (blockPinList != null)
		{
			pinList.AddRange(blockPinList);
		}

		return pinList;
	}
	
	//--------------------------------------------------------------------------
	public List<Toy> GetPinList(Pin.Style style_)
	{
		// Same lookup as above, filtered to pins whose style equals style_, in round-then-block
		// order.
		List<Toy> roundPinList = GetToyList(typeof(PinRound));
		List<Toy> blockPinList = GetToyList(typeof(PinBlock));

		List<Toy> pinList = new List<Toy>();
		if (roundPinList != null)
		{
			for (int i = 0; i < roundPinList.Count; ++i)
			{
				if (((Pin)roundPinList[i]).style == style_)
				{
					pinList.Add(roundPinList[i]);
				}
			}
		}
		if (blockPinList != null)
		{
			for (int i = 0; i < blockPinList.Count; ++i)
			{
				if (((Pin)blockPinList[i]).style == style_)
				{
					pinList.Add(blockPinList[i]);
				}
			}
		}
		
		return pinList;
	}

	//--------------------------------------------------------------------------
	public void RegisterPinContainer(PinContainer pinContainer_)
	{
		// Logs the error but still adds the entry to the list.
		if (pinContainer_ == null)
		{
			Helpers.LogError("Trying to register null pinContainer");
		}
		
		m_PinContainerList.Add(pinContainer_);
	}
	
	//--------------------------------------------------------------------------
	public void RegisterGoal(Goal goal_)
	{
		// As with pin containers, a null goal is logged and then added.
		if (goal_ == null)
		{
			Helpers.LogError("Trying to register null goal");
		}

		m_GoalList.Add(goal_);
	}

	//--------------------------------------------------------------------------
	public void PlayFlipperSound()
	{
    }
	
	//--------------------------------------------------------------------------
	private void Pause(bool enable_)
	{
		// Pausing sets Time.timeScale to 0, which stops physics, Update's scaled timer and
		// WaitForSeconds delays.
		if (enable_)
		{
			Time.timeScale = 0.0f;
			Main.instance.EnableMusicLowPassAudioFilter(true);
            Main.instance.isDebugButtonOn = true;
		}
		else
		{
			// Unpausing keeps the low-pass filter on while the ball is KO, and re-enables input
			// and hides the debug button.
			Time.timeScale = 1.0f;
			
			if (m_Ball != null)
			{
				if (!m_Ball.GetIsKo())
				{
					Main.instance.EnableMusicLowPassAudioFilter(false);
				}
				if (!m_Ball.isCaptured)
				{
					// Update recomputes this flag anyway while in ShowingBoard.
					m_IsBoardTimerPaused = false;
				}
			}
			else
			{
				Main.instance.EnableMusicLowPassAudioFilter(false);
			}
            Main.instance.isDebugButtonOn = false;
            InputController.instance.isEnabled = true;
		}
	}

	//--------------------------------------------------------------------------
	public bool ChangeControlState(ControlState controlState_)
	{
		// Records the new control state and returns whether it changed; neither case takes any
		// further action.
		if (m_ControlState != controlState_)
		{
			m_ControlState = controlState_;

			switch (m_ControlState)
			{
				case ControlState.Default:
				{
					break;
				}

				case ControlState.Captured:
				{
					break;
				}
			}
			return true;
		}
		return false;
	}
	
	//--------------------------------------------------------------------------
	IEnumerator DelayShowMission(float delay_)
	{
        // The coroutine waits in scaled time, then moves to ShowingMission whatever the state has
        // become in the meantime.
        yield return new WaitForSeconds(delay_);
		ChangeState(State.ShowingMission);
    }

	//--------------------------------------------------------------------------
	IEnumerator DelayShowGameOver(float delay_)
	{
        // The same pattern leads to ShowingGameOver, which shows the game-over result.
        yield return new WaitForSeconds(delay_);
		ChangeState(State.ShowingGameOver);
    }

	//--------------------------------------------------------------------------
	private void PopulateExitRewards()
	{
		// prepopulate the rewards list
		for(int i = 0; i<5; i++)
		{
			// Every exit starts with one placeholder reward of style None and quantity -1.
			List<ExitReward> exitList = new List<ExitReward>(1);
			exitList.Add(ExitReward.Create(ExitReward.Style.None, -1));
			
			m_ExitRewards.Add(exitList);
		}
		
		//try to get current level
		ProgressionJourneyEntryLevel levelEntry = Main.instance.user.progression.FindEntryByNodeName(Main.instance.loadedJourneyNodeName) as ProgressionJourneyEntryLevel;
		
		// early levels give energy at the other exits
		int levelsPerGiveAway = 5;
		
		// Players with at most five journey level and gate entries get 1 energy at exits 1, 2, 4
		// and 5. Other players keep the placeholders there.
		if(Main.instance.user.progression.numJourneyLevelAndGateEntries <= levelsPerGiveAway)
		{
			m_ExitRewards[0][0].style = ExitReward.Style.Energy;
			m_ExitRewards[0][0].quantity = 1;
			m_ExitRewards[4][0].style = ExitReward.Style.Energy;
			m_ExitRewards[4][0].quantity = 1;
		}
		
		if(Main.instance.user.progression.numJourneyLevelAndGateEntries <= levelsPerGiveAway)
		{
			m_ExitRewards[1][0].style = ExitReward.Style.Energy;
			m_ExitRewards[1][0].quantity = 1;
			m_ExitRewards[3][0].style = ExitReward.Style.Energy;
			m_ExitRewards[3][0].quantity = 1;
		}
		
		// The middle exit gets a random reward when there is no progression entry for this level
		// or its recorded exit tier is below 3. Otherwise it gives plain energy.
		if (levelEntry == null || levelEntry.exitCollectorTier < 3)
		{
            // grab any powerup specs for powerups that are unlocked
            List<PowerupSpec> powerupSpecList = Main.instance.user.progression.GetUnlockedPowerupSpecs();
            List<ExitReward.Style> allRewardsStyleList = new List<ExitReward.Style>();
            allRewardsStyleList.Add(ExitReward.Style.Coin);   // 
            allRewardsStyleList.Add(ExitReward.Style.Coin);   // add 6 coins so every time we have a higher likelihood of getting some coins
            allRewardsStyleList.Add(ExitReward.Style.Coin);   //
            allRewardsStyleList.Add(ExitReward.Style.Coin);   //
            allRewardsStyleList.Add(ExitReward.Style.Coin);   //
            allRewardsStyleList.Add(ExitReward.Style.Coin);   //
            
            // Only unlocked powerups that map to an exit reward style join the pool.
            if (powerupSpecList != null)
            {
                for (int i = 0; i < powerupSpecList.Count; ++i)
                {
                    ExitReward.Style powerupExitRewardStyle = ExitReward.ConvertPowerupStyleToExitRewardStyle(powerupSpecList[i].powerupStyle);
                    if (powerupExitRewardStyle != ExitReward.Style.None)
                    {
                        allRewardsStyleList.Add(powerupExitRewardStyle);
                    }
                }
            }
            
            // pick a random one
            int randomExitIndex = UnityEngine.Random.Range(0, allRewardsStyleList.Count);
            
            // Random.Range with integers excludes the upper bound. Example: six coins plus two
            // powerups makes eight entries, so a coin comes up with a chance of 6/8.
            m_ExitRewards[2][0].style = allRewardsStyleList[randomExitIndex];
            m_ExitRewards[2][0].quantity = 1;
            
            // The randomized middle exit also grants 1 energy as a second reward.
            m_ExitRewards[2].Add(ExitReward.Create(ExitReward.Style.Energy, 1));
		}
		else
		{
			//just give em energy
			m_ExitRewards[2][0].style = ExitReward.Style.Energy;
			m_ExitRewards[2][0].quantity = 1;
		}
		
		// Fired once all five reward lists are filled.
		SafeSendEvent<EventArgs>(PopulatedExitRewardsEvent, EventArgs.Empty);
	}
}
