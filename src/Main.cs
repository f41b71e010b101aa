/*
 * Keeps one app-wide object alive across scenes that holds the current user, debug toggles, and
 * the scene and journey node being played. It also runs the top-level state machine. Static events
 * from the front end, journey, cutscene, game and ad code call ChangeState, which loads the
 * matching scene: FrontEnd directly, and Journey, Cutscene and Game asynchronously behind a
 * LoadingScreen, with a post-game ad state between a finished game and the journey. Each scene
 * change raises its own static event. It also turns app focus and pause callbacks into background
 * events, and it manages the music low-pass filter and the screen sleep timeout.
 */
using UnityEngine;
using System;
using System.Collections;
using Lanviria;
using Evsaria;
using System.IO;

public class Main : MonoBehaviour
{
    //-- Enums -------------------------------------------//
    //
    public enum State
    {
        None = 0,
        FrontEnd,
        Journey,
        Cutscene,
        Game,
        PostGameAd
    };

    public enum PinPhysics
    {
        VelocityA = 0,
        Num
    };

    public enum ReturnToJourneyStyle
    {
        None = 0,
        Stay,
        Restart,
        Next
    }

    public delegate void MainEventHandler<T>(T args_);

    //-- Events ------------------------------------------//
    //
    public static event MainEventHandler<System.EventArgs> AppEnterBackgroundEvent;
    public static event MainEventHandler<System.EventArgs> AppReturnFromBackgroundEvent;
    public static event MainEventHandler<System.EventArgs> AppLastRitesEvent;

    public static event MainEventHandler<System.EventArgs> DebugResetEvent;
    public static event MainEventHandler<System.EventArgs> DebugGameOverEvent;

    public static event MainEventHandler<System.EventArgs> ChangedToFrontEndEvent;
    public static event MainEventHandler<System.EventArgs> ChangedToJourneyEvent;
    public static event MainEventHandler<System.EventArgs> ChangedToCutsceneEvent;
    public static event MainEventHandler<System.EventArgs> ChangedToGameEvent;

    /// <summary>
    /// An event with no subscribers is null, so the call is skipped then. Passing the event as an
    /// argument copies the delegate, so the check and the call use the same handler list even if a
    /// handler unsubscribes in between.
    /// </summary>
    protected void SafeSendEvent<T>(MainEventHandler<T> event_, T args_)
    {
        if (null != event_)
        {
            event_(args_);
        }
    }

    //-- Property ----------------------------------------//
    //
    public static Main instance
    {
        get
        {
            // When no Main has woken yet, this loads one from the Prefabs/Main resource and marks
            // it as not scene-loaded, so its Start skips the server fetch and the switch to
            // FrontEnd. Instantiate runs the copy's Awake, which already sets m_Instance before
            // this assignment.
            if (m_Instance == null)
            {
                // If the Main member is null, then the script is NOT in the scene.  We must load it ourselves
                m_LoadedByScene = false;

                // Load the instance of Main for our use from the resources folder
                GameObject templateGameOb = Instantiate(Resources.Load("Prefabs/Main")) as GameObject;
                m_Instance = templateGameOb.GetComponent<Main>();
            }

            return m_Instance;
        }
    }

    public State state
    {
        get { return m_State; }
    }

    public User user
    {
        get { return m_User; }
        set { m_User = value; }
    }

    public bool IsLoadingScreenOn
    {
        // The loading screen destroys itself after its outro. Unity's overloaded comparison treats
        // a destroyed object as null, so this becomes false without Main clearing the field.
        get { return (null != m_LoadingScreen); }
    }

    public static string baasAppVersionString
    {
        get
        {
            return CurrentBundleVersion.version;
        }
    }

    public static float baasAppVersionNumber
    {
        get
        {
            // Convert the version string to a floating point value;
            string currentVersion = CurrentBundleVersion.version;
            // Parses with the invariant culture, so a dot is the decimal separator on any device
            // locale: "1.5" gives 1.5f. A string with more than one dot, such as "1.2.3", is not a
            // number, and Convert.ToSingle throws FormatException.
            return System.Convert.ToSingle(currentVersion, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public bool isSoundOn
    {
        get { return m_IsSoundOn; }
    }

    public bool isDebugButtonOn
    {
        get { return m_IsDebugButtonOn; }
        set { m_IsDebugButtonOn = value; }
    }

    public bool isDebugMenuOn
    {
        get { return m_IsDebugMenuOn; }
        set { m_IsDebugMenuOn = value; }
    }

    public bool isDebugLoginZoneOn
    {
        get { return m_IsDebugLoginZoneOn; }
    }

    public AsyncOperation loadingAsyncOperation
    {
        get { return m_LoadingAsyncOperation; }
    }

    public bool isTouchToyOnly
    {
        get { return m_IsTouchToyOnly; }
    }

    public bool isFlypaperTap
    {
        get { return m_IsFlypaperTap; }
    }

    public PinPhysics pinPhysics
    {
        get { return m_PinPhysics; }
    }

    public bool isDebugShowPinCollisions
    {
        get { return m_IsDebugShowPinCollisions; }
    }

    public bool isDebugTestLevelsAvailable
    {
        get { return m_IsDebugTestLevelsAvailable; }
    }

    public bool isPauseStringTimeoutOnCapture
    {
        get { return m_IsPauseStringTimeoutOnCapture; }
    }

    public String loadedSceneName
    {
        get { return m_LoadedSceneName; }
        set { m_LoadedSceneName = value; }
    }

    public String loadedJourneyNodeName
    {
        get { return m_LoadedJourneyNodeName; }
        set { m_LoadedJourneyNodeName = value; }
    }

    public ReturnToJourneyStyle returnToJourneyStyle
    {
        get { return m_ReturnToJourneyStyle; }
    }

    public bool isShowTimer
    {
        get { return m_IsShowTimer; }
        set { m_IsShowTimer = value; }
    }

    //-- Class Members -----------------------------------------//
    //
    private static readonly string TAG = typeof(Main).Name;

    private static Main         m_Instance = null;
    /// <summary>
    /// Static and true by default. Only the instance getter clears it, for a Main created from the
    /// prefab rather than placed in a scene.
    /// </summary>
    private static bool         m_LoadedByScene = true;

    private State               m_State = State.None;
    private User                m_User = null;

    private bool                m_IsSoundOn = true;
    private bool                m_IsDebugMenuOn = false;
    private bool                m_IsDebugButtonOn = true;
    private bool                m_IsDebugLoginZoneOn = false;
    /// <summary>
    /// Holds the loading screen created for the most recent async load and is reassigned on each
    /// Journey, Cutscene or Game change.
    /// </summary>
    private GameObject          m_LoadingScreen = null;
    private AsyncOperation      m_LoadingAsyncOperation = null;

    ////////////
    // DEBUG TOGGLES
    [SerializeField]
    private bool                m_IsFlypaperTap = false;
    [SerializeField]
    private bool                m_IsTouchToyOnly = true;
    [SerializeField]
    private bool                m_IsDebugTestLevelsAvailable = true;

    private PinPhysics          m_PinPhysics = PinPhysics.VelocityA;

    private bool                m_IsDebugShowPinCollisions = false;
    private bool                m_IsPauseStringTimeoutOnCapture = true;
    //
    ////////////

    [SerializeField]
    private GameObject          m_AudioControllerPrefab = null;

    private string              m_LoadedSceneName = null;
    private string              m_LoadedJourneyNodeName = null;
    /// <summary>
    /// Set from the finished game's event and reset to None when the front end hands over to the
    /// journey; read through returnToJourneyStyle.
    /// </summary>
    private ReturnToJourneyStyle m_ReturnToJourneyStyle = ReturnToJourneyStyle.None;

    // Flurry!
    private string              m_FlurryAppKey = "YOUR_FLURRY_API_KEY";


    // Timer
    private bool                m_IsShowTimer = false;


    private AudioLowPassFilter  m_MusicLowPassFilter;

    /// <summary>
    /// Captured in Awake, before any call can switch sleeping off, so EnableScreenSleepTimeout
    /// restores the device's original setting.
    /// </summary>
    private int                 m_DefaultScreenSleepTimeoutDuration;

    //==========================================
    // UNITY OnEnable
    //==========================================
    private void OnEnable()
    {
        // Three front-end screens share one handler. Both the objective's PlayGameEvent and a
        // finished cutscene view lead to Game, with the scene and node names taken from their
        // args. The removals in OnDisable must mirror these, since the events are static.
        FrontEndGuiLogin.FrontEndFinishedEvent += HandleChangeToJourneyEvent;
        FrontEndGuiSignUp.FrontEndFinishedEvent += HandleChangeToJourneyEvent;
        FrontEndGuiPlay.FrontEndFinishedEvent += HandleChangeToJourneyEvent;
        JourneyGuiObjective.PlayCutsceneEvent += HandleChangeToCutsceneEvent;
        JourneyGuiObjective.PlayGameEvent += HandleChangeToGameEvent;
        CutsceneGui.ViewingFinishedEvent += HandleChangeToGameEvent;
        Game.GameFinishedEvent += HandleGameFinishedEvent;
        AdSystem.AdFinishedEvent += HandleAdFinishedEvent;
        // An ad finishing and no ad being shown end the post-game ad state the same way.
        AdSystem.NoAdShownEvent += HandleAdFinishedEvent;
    }

    //==========================================
    // UNITY OnDisable
    //==========================================
    private void OnDisable()
    {
        FrontEndGuiLogin.FrontEndFinishedEvent -= HandleChangeToJourneyEvent;
        FrontEndGuiSignUp.FrontEndFinishedEvent -= HandleChangeToJourneyEvent;
        FrontEndGuiPlay.FrontEndFinishedEvent -= HandleChangeToJourneyEvent;
        JourneyGuiObjective.PlayCutsceneEvent -= HandleChangeToCutsceneEvent;
        JourneyGuiObjective.PlayGameEvent -= HandleChangeToGameEvent;
        CutsceneGui.ViewingFinishedEvent -= HandleChangeToGameEvent;
        Game.GameFinishedEvent -= HandleGameFinishedEvent;
        AdSystem.AdFinishedEvent -= HandleAdFinishedEvent;
        AdSystem.NoAdShownEvent -= HandleAdFinishedEvent;
    }

    //-- Event Handlers ----------------------------------//
    //
    private void HandleChangeToJourneyEvent(System.EventArgs args_)
    {
        // Clears the return style, since arriving from the front end follows no finished game.
        m_ReturnToJourneyStyle = ReturnToJourneyStyle.None;
        ChangeState(State.Journey);
    }

    private void HandleChangeToCutsceneEvent(EventArgsStringString args_)
    {
        // s1 is the scene name and s2 the journey node name. Cutscene stores them while loading
        // its fixed scene, and Game loads s1 itself.
        ChangeState(State.Cutscene, args_.s1, args_.s2);
    }

    private void HandleChangeToGameEvent(EventArgsStringString args_)
    {
        ChangeState(State.Game, args_.s1, args_.s2);
    }

    private void HandleGameFinishedEvent(EventArgsReturnToJourneyStyle args_)
    {
        m_ReturnToJourneyStyle = args_.style;
        ChangeState(State.PostGameAd);
    }

    private void HandleAdFinishedEvent(System.EventArgs args_)
    {
        // Ad events outside PostGameAd are ignored, so an ad that closes at another time does not
        // jump to the journey.
        if (State.PostGameAd == m_State)
        {
            ChangeState(State.Journey);
        }
    }

    //==========================================
    // UNITY Awake
    //==========================================
    void Awake()
    {
        DontDestroyOnLoad(this);

        // A Main that wakes after the instance is set leaves it in place, but it still runs the
        // rest of this setup and survives scene loads.
        if (m_Instance == null)
        {
            m_Instance = this;
        }

        // Instantiate a user that we can manipulate arbitrarily
        m_User = User.Create();

        // Seems like this gets un-done if we switch to another scene
        Application.targetFrameRate = 60;

        // Though this component needs to be in every scene if its enabled
        FpsDisplay.instance.enabled = false;

        // And make sure we have a profile cache
        ProfileCache.instance.enabled = true;

        // Make sure we have a platform
        Platform.instance.enabled = true;

        // Make sure we have a global config
        GlobalConfig.instance.enabled = true;

        // And initialize the ad system
        // Need to make sure user is not null before enabling AdSystem
        AdSystem.instance.enabled = true;

        // Sync our sound state with the system
        m_IsSoundOn = (AudioListener.volume > 0.0f) ? true : false;

        // Fire up the AudioController prefab
        GameObject audioControllerGob = Instantiate(m_AudioControllerPrefab) as GameObject;
        Helpers.Log(TAG + ": AudioController gob is " + audioControllerGob);

        // Make sure we have localization
        Localization.instance.currentLanguage = "English";

        // Make Flurry
        FlurryAnalytics.startSession(m_FlurryAppKey);
        FlurryAnalytics.setSessionReportsOnCloseEnabled(true);
        FlurryAnalytics.setSessionReportsOnPauseEnabled(true);

        // Make the Settings exist
        Settings.instance.enabled = true;

        m_DefaultScreenSleepTimeoutDuration = Screen.sleepTimeout;
    }

    //==========================================
    // UNITY Start
    //==========================================
    void Start()
    {
        // Only a Main placed in a scene starts the server fetch and the first change to FrontEnd.
        // One loaded through the instance getter stays in None until an event calls ChangeState.
        if (m_LoadedByScene)
        {
            // Kick off an async server sync to ensure all constants are up to date
            Platform.instance.FetchFromServer();

            // Change to the first real state
            ChangeState(State.FrontEnd);
        }
    }

    private void OnApplicationFocus(bool isFocused_)
    {
        Helpers.Log(TAG + ": OnApplicationFocus " + isFocused_);

        // A focus loss and a pause both raise AppEnterBackgroundEvent, so a backgrounding that
        // triggers both callbacks raises it twice.
        if (false == isFocused_)
        {
            AppEnterBackground();
        }
        else
        {
            AppReturnFromBackground();
        }
    }

    private void OnApplicationPause(bool isPaused_)
    {
        Helpers.Log(TAG + ": OnApplicationPause " + isPaused_);

        if (true == isPaused_)
        {
            AppEnterBackground();
        }
        else
        {
            AppReturnFromBackground();
        }
    }

    private void OnApplicationQuit()
    {
        Helpers.Log(TAG + ": OnApplicationQuit ");
    }

    private void AppEnterBackground()
    {
        SafeSendEvent<System.EventArgs>(AppEnterBackgroundEvent, System.EventArgs.Empty);
    }

    private void AppReturnFromBackground()
    {
        SafeSendEvent<System.EventArgs>(AppReturnFromBackgroundEvent, System.EventArgs.Empty);
    }

    private void AppLastRites()
    {
        SafeSendEvent<System.EventArgs>(AppLastRitesEvent, System.EventArgs.Empty);
    }

    private bool ChangeState(State state_)
    {
        // Passes null names. The callers here use it only for Journey, FrontEnd and PostGameAd,
        // and none of those branches reads the names.
        return ChangeState(state_, null, null);
    }

    //===============================================================
    // ChangeState()
    //===============================================================
    private bool ChangeState(State state_, string sceneName_, string journeyNodeName_)
    {
        // Asking for the current state returns false and changes nothing, so no scene reloads and
        // the stored names are kept. Each real change first closes the debug menu.
        if (m_State != state_)
        {
            m_State = state_;

            m_IsDebugMenuOn = false;

            switch (m_State)
            {
                case State.FrontEnd:
                    m_IsDebugButtonOn = true;

                    // Ensure the game unpauses when retuning to the front end
                    Time.timeScale = 1.0f;
                    // FrontEnd loads synchronously with no loading screen and leaves
                    // m_LoadingAsyncOperation and m_LoadingScreen as they were.
                    Application.LoadLevel("FrontEnd");

                    SafeSendEvent<System.EventArgs>(ChangedToFrontEndEvent, System.EventArgs.Empty);
                    break;

                case State.Journey:
                    m_IsDebugButtonOn = true;

                    // Ensure the game unpauses when retuning to the front end
                    Time.timeScale = 1.0f;
                    // Each async branch spawns a fresh LoadingScreen from resources and stores its
                    // load operation for loadingAsyncOperation. It raises its event as soon as
                    // loading begins, before the new scene is active.
                    m_LoadingScreen = Instantiate(Resources.Load("Prefabs/LoadingScreen")
                        , Vector3.forward * -1000
                        , Quaternion.identity) as GameObject;
                    m_LoadingAsyncOperation = Application.LoadLevelAsync("Journey");

                    SafeSendEvent<System.EventArgs>(ChangedToJourneyEvent, System.EventArgs.Empty);
                    break;

                case State.Cutscene:
                    m_IsDebugButtonOn = false;

                    m_LoadedSceneName = sceneName_;
                    m_LoadedJourneyNodeName = journeyNodeName_;

                    // Ensure the game unpauses when retuning to the front end
                    Time.timeScale = 1.0f;
                    m_LoadingScreen = Instantiate(Resources.Load("Prefabs/LoadingScreen")
                        , Vector3.forward * -1000
                        , Quaternion.identity) as GameObject;
                    m_LoadingAsyncOperation = Application.LoadLevelAsync("Cutscene");

                    SafeSendEvent<System.EventArgs>(ChangedToCutsceneEvent, System.EventArgs.Empty);
                    break;

                case State.Game:
                    m_IsDebugButtonOn = false;

                    m_LoadedSceneName = sceneName_;
                    m_LoadedJourneyNodeName = journeyNodeName_;

                    // Ensure the game unpauses when retuning to the front end
                    Time.timeScale = 1.0f;
                    m_LoadingScreen = Instantiate(Resources.Load("Prefabs/LoadingScreen")
                        , Vector3.forward * -1000
                        , Quaternion.identity) as GameObject;
                    // Only game loads show a tip. The call comes after Instantiate, whose Awake
                    // has already hidden the tip anchor, so the tip stays visible.
                    m_LoadingScreen.GetComponent<LoadingScreen>().ShowTip();
                    m_LoadingAsyncOperation = Application.LoadLevelAsync(m_LoadedSceneName);

                    SafeSendEvent<System.EventArgs>(ChangedToGameEvent, System.EventArgs.Empty);
                    break;

                case State.PostGameAd:
                    // The current scene stays loaded while the ad runs. AdFinishedEvent or
                    // NoAdShownEvent then moves the app to Journey.
                    AdSystem.instance.ShowPostGameAd();
                    break;
            }

            return true;

        }

        return false;
    }

    //===============================================================
    // DeleteAll()
    //===============================================================
    public void DeleteAll()
    {
        Helpers.Log(TAG + ": Deleting All");
        //Start Over!!!
        if (null != Main.instance.user)
        {
            m_User.Clear();
            m_User.FbLogOut();
            m_User.LogOut();
            Destroy(m_User);
        }

        // Solve the "Could not delete user: User is not logged in" issue
        PlayerPrefs.DeleteAll();

        instance.loadedSceneName = null;
        instance.loadedJourneyNodeName = null;

        ChangeState(State.FrontEnd);
    }

    //==========================================================================================
    // FUNCTIONS
    //
    public void EnableMusicLowPassAudioFilter(bool enable_)
    {
        // The filter is looked up on the current music object and cached. If no music is playing,
        // the call does nothing and a later call tries again. Unity's null comparison treats a
        // destroyed filter as null, which triggers a new lookup.
        if (null == m_MusicLowPassFilter)
        {
            AudioObject musicAudioObject = AudioController.GetCurrentMusic();
            if (null != musicAudioObject)
            {
                m_MusicLowPassFilter = musicAudioObject.GetComponent<AudioLowPassFilter>();
            }
        }

        if (null != m_MusicLowPassFilter)
        {
            m_MusicLowPassFilter.enabled = enable_;
        }
    }

    //==========================================================================================
    // FUNCTIONS
    //
    public void DisableScreenSleepTimeout()
    {
        // Disable the screen from timing out, but don't bother records the old value as its a singleton
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    /// <summary>
    /// Each call starts its own coroutine. A pending one still restores the saved timeout even if
    /// DisableScreenSleepTimeout is called in the meantime, and it stops if Main is disabled or
    /// destroyed.
    /// </summary>
    public void EnableScreenSleepTimeout(float delay_)
    {
        // Enable the screen sleep timeout after a delay
        StartCoroutine(DelayedResetScreenSleepTimeout(delay_));
    }

    //-- Coroutines  -------------------------------------//
    //
    private IEnumerator DelayedResetScreenSleepTimeout(float delay_)
    {
        // WaitForSeconds runs on scaled time, so while Time.timeScale is 0 the restore waits until
        // time resumes.
        yield return new WaitForSeconds(delay_);

        Screen.sleepTimeout = m_DefaultScreenSleepTimeoutDuration;
    }
}
