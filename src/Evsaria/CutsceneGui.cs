using UnityEngine;
using System;
using System.Collections.Generic;
using Lanviria;

namespace Evsaria {
/// <summary>
/// Scene-level controller for story cutscenes: picks the cinematic keyed by the loaded journey
/// node, runs it, and reports completion through ViewingFinishedEvent and analytics.
/// </summary>
public class CutsceneGui : MonoBehaviour
{
	//	statics
	public delegate void CutSceneGuiEventHandler<T>( T args_ );
	public static event CutSceneGuiEventHandler<EventArgs> LoadingCompleteEvent;
	public static event CutSceneGuiEventHandler<EventArgsStringString> ViewingFinishedEvent;

	static private CutsceneGui m_Instance = null;
	//	properties
	public static bool isInstanceValid { get { return m_Instance != null; } }
	public static CutsceneGui instance { get { return m_Instance; } }
	public UICamera nguiCamera { get { return m_NguiCamera; } }

	//	SERIALIZABLES
	[SerializeField] private UICamera m_NguiCamera = null;

	//	DEBUG
	[SerializeField] private string m_DebugJourneyNodeName = null;	//	uniquely identifies a line on the story line and thus narrative to load

	//	PRIVATES
	private DateTime m_StartedWatchingTime;
	/// <summary>
	/// Keyed by each cinematic's associatedLevelName, which is matched against
	/// loadedJourneyNodeName.
	/// </summary>
	private Dictionary<string, CutsceneGuiCinematic> m_Cinematics = new Dictionary<string, CutsceneGuiCinematic>();	//	one for each scene, not cinematics by name
	[SerializeField] private UIButton m_SkipButton = null;	
	[SerializeField] private UIButton m_NextButton = null;	

	protected void SafeSendEvent<T>( CutSceneGuiEventHandler<T> event_, T args_ )
	{
		if ( event_ != null )
			event_( args_ );
	}

	//	the player skips the rest of the cutscene
	private void OnSkipButtonClick( GameObject gob_ )
	{
		FinishViewing( false );
	}

	private void OnNextButtonClick( GameObject gob_ )
	{
		CutsceneGuiCinematic cg = null;
		// Does nothing when no cinematic matches the loaded node.
		if ( m_Cinematics.TryGetValue( Main.instance.loadedJourneyNodeName, out cg ) ) {
			cg.NextPage();
		}
	}

	void Awake()
	{
		// Last instance created wins; there is no guard against duplicates.
		m_Instance = this;

		Main.instance.enabled = true;	//	need to turn back on for scene

		//	make sure time runs at normal speed for the cutscene
		Time.timeScale = 1f;

		//	get all the cinematic scripts in our childen and key them by their associated level name
		CutsceneGuiCinematic[] cgArr = GetComponentsInChildren<CutsceneGuiCinematic>();
		for ( int i = 0; i < cgArr.Length; ++i ) {
			// With duplicate keys only the first child found is kept; later ones are ignored.
			if ( !m_Cinematics.ContainsKey( cgArr[i].associatedLevelName ) ) {
				m_Cinematics.Add( cgArr[i].associatedLevelName, cgArr[i] );
			}
		}
	}

	void Start()
	{
		//	if the main gob didn't do any setup, then we are in InvokeViewer mode and we need to load our data from the debug values
		if ( string.IsNullOrEmpty( Main.instance.loadedJourneyNodeName ) ) {
			Main.instance.loadedJourneyNodeName = m_DebugJourneyNodeName;

			//	the 'JourneyNode' is the scene name formatted like this: 'Journey12'. if we remove the prefix of 'Journey' and convert to number, we can index the levelOrder list for real scene name
			int levelIndex = -1;
			// For example, "Journey12" extracts 12 and reads levelOrderList[11]. The list is
			// 1-based by node number, so a 0 would index -1.
			if ( Lanviria.Helpers.ExtractIntFromString( m_DebugJourneyNodeName, ref levelIndex ) ) {
				Main.instance.loadedSceneName = GlobalConfig.instance.levelOrderList[levelIndex - 1];
			}
		}

		//	now tell the watcher that we are done loading and about to show the cutscene - important to call now since we can exit early
		SafeSendEvent( LoadingCompleteEvent, EventArgs.Empty );

		//	if we have a cinematic for this scene, then view it
		CutsceneGuiCinematic cg;
		// When no cinematic matches, ViewingFinishedEvent is sent straight away and no analytics
		// are logged.
		if ( m_Cinematics.TryGetValue( Main.instance.loadedJourneyNodeName, out cg ) ) {
			//	key things on the 'JourneyNode' because that uniquely identifies this cinematic to view
			Main.instance.DisableScreenSleepTimeout();

			//	can start the cutscene now
			m_StartedWatchingTime = DateTime.UtcNow;	//	start this clock BEFORE we actually do the trigger which starts it buildup
			cg.Trigger();
		} else {
			//	skip it - tell watcher we are done viewing
			SafeSendEvent( ViewingFinishedEvent, new EventArgsStringString( Main.instance.loadedSceneName, Main.instance.loadedJourneyNodeName ) );
		}
	}

	//	called when the cinematic is finished or skipped
	public void FinishViewing( bool didWatchEntirely_ )
	{
		//	tell the watcher it is finished viewing
		Main.instance.EnableScreenSleepTimeout( 10f );

		SendFinishedWatchingAnalytics( didWatchEntirely_ );

		SafeSendEvent( ViewingFinishedEvent, new EventArgsStringString( Main.instance.loadedSceneName, Main.instance.loadedJourneyNodeName ) );
	}

	protected void SendFinishedWatchingAnalytics( bool didWatchEntirely_ )
	{
		if ( !Main.instance.user.isFullyLoggedIn )
			return;

		if ( Main.instance.user.IsExcludeFromAnalyticis() )
			return;

		// Measured from when Start began the cinematic; truncated to whole seconds when logged.
		double durationInSeconds = (DateTime.UtcNow - m_StartedWatchingTime).TotalSeconds;

		Dictionary<string, string> eventParams = new Dictionary<string, string>();
		eventParams[ "completed" ] 		= didWatchEntirely_.ToString();
		eventParams[ "watched_time" ] 	= ((int)durationInSeconds).ToString();

		// Event name is "cutscene_" plus the journey node name, for example "cutscene_Journey12".
		FlurryAnalytics.logEventWithParameters( "cutscene" + "_" + Main.instance.loadedJourneyNodeName, eventParams, false );
	}

	public void ShowButtons( bool isShow_ )
	{
		m_SkipButton.gameObject.SetActive( isShow_ );
		m_NextButton.gameObject.SetActive( isShow_ );
	}
}
}
