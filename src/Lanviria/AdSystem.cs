/*
 * Wraps the Vungle ad SDK in a component that is created lazily on Main's game object, and
 * re-raises the SDK's ad-start and ad-end callbacks as static events. Vungle callbacks are hooked
 * in OnEnable and unhooked in OnDisable, and the SDK is initialised in Start. ShowPostGameAd uses
 * platform-supplied interval and threshold data to decide whether a post-game ad is attempted.
 * Every path that does not reach ShowAd raises NoAdShownEvent instead.
 */
using UnityEngine;
using System;


namespace Lanviria
{
	public class AdSystem : MonoBehaviour
	{
		private static AdSystem	m_Instance;

		/// <summary>
		/// The component is created on first access by adding it to Main's game object. If that
		/// object is missing, an error is logged and null is returned.
		/// </summary>
		public static AdSystem instance { get {
				if( m_Instance == null ) {
					GameObject mainGob = Main.instance.gameObject;

					if( mainGob != null ) {
						m_Instance = mainGob.AddComponent<AdSystem>();
					} else {
						Helpers.LogError("No 'Main' Gob found");
					}
				}

				return m_Instance; } }

		// Events

		public delegate void AdSystemEventHandler<T> (T args_);
		
		public static event AdSystemEventHandler<EventArgs> AdStartedEvent;
		public static event AdSystemEventHandler<EventArgs> AdFinishedEvent;
		public static event AdSystemEventHandler<EventArgs> NoAdShownEvent;

		private static readonly string	TAG = typeof( AdSystem ).Name;




		// ---------- Super Class override methods ----------

		private void OnEnable() {
			Vungle.onAdStartedEvent	+= HandleVungleAdStartedEvent;
			Vungle.onAdEndedEvent	+= HandleVungleAdEndedEvent;
			Vungle.onAdViewedEvent	+= HandleVungleAdViewedEvent;
		}

		private void OnDisable() {
			Vungle.onAdStartedEvent	-= HandleVungleAdStartedEvent;
			Vungle.onAdEndedEvent	-= HandleVungleAdEndedEvent;
			Vungle.onAdViewedEvent	-= HandleVungleAdViewedEvent;
		}

		/// <summary>
		/// Invoking an event with no subscribers would throw, so callers pass the event here and
		/// the call is skipped when it is null.
		/// </summary>
		protected void SafeSendEvent<T>(AdSystemEventHandler<T> event_, T args_)
		{
			if( event_ != null ) {
				event_( args_ );
			}
		}

		private void HandleVungleAdStartedEvent() {
			Debug.Log( TAG + ": HandleVungleAdStartedEvent" );
			
			SafeSendEvent( AdStartedEvent, EventArgs.Empty );
		}
		
		private void HandleVungleAdEndedEvent() {
			Debug.Log( TAG + ": HandleVungleAdEndedEvent" );
			
			SafeSendEvent( AdFinishedEvent, EventArgs.Empty );
		}
		
		/// <summary>
		/// Only logs the watched and total lengths; it raises no event.
		/// </summary>
		private void HandleVungleAdViewedEvent(double watched_, double length_) {
			Debug.Log( TAG + ": HandleVungleAdViewedEvent. watched: " + watched_ + ", length: " + length_ );
		}

		private void Start () {
			Vungle.init( "TODO", "YOUR_VUNGLE_APP_ID" );
		}




		// ---------- Public methods ----------


		public void ShowAd() {

			Helpers.Log( TAG + ": ShowAd called" );
			// Ad sound is on when either sound effects or music are enabled.
			Vungle.setSoundEnabled( Settings.instance.isSfxEnabled || Settings.instance.isMusicEnabled);
			Vungle.displayAdvert( true );
		}
		
		
		/// <summary>
		/// Counts post-game requests that arrive with valid platform data. It increments before the
		/// progression check, so requests from players below the node threshold still count toward
		/// the interval.
		/// </summary>
		private int m_NumRequestsSinceLastPostGameAd;

		public void ShowPostGameAd()
		{
			int requestInterval;
			int nodeUnlockThreshold;

			if( Platform.instance.TryGetAdPostGameData( out requestInterval, out nodeUnlockThreshold ) ) {

				m_NumRequestsSinceLastPostGameAd++;

				if( Main.instance.user.progression.lastLevelOrGateEntry != null &&
				   	Main.instance.user.progression.lastLevelOrGateEntry.journeyNodeIndex > nodeUnlockThreshold) {

					// With an interval of 3, the first two qualifying requests raise
					// NoAdShownEvent. The third resets the counter to 0 and tries to show the ad.
					if( m_NumRequestsSinceLastPostGameAd >= requestInterval ) {
						m_NumRequestsSinceLastPostGameAd = 0;

						if( Vungle.isAdvertAvailable() ) {
							ShowAd();
						} else {
							Debug.LogWarning( "Vungle ad was asked to show, but has no advert available" );

							SafeSendEvent( NoAdShownEvent, EventArgs.Empty );
						}
					} else {
						SafeSendEvent( NoAdShownEvent, EventArgs.Empty );
					}

				} else {
					SafeSendEvent( NoAdShownEvent, EventArgs.Empty );
				}

			} else {
				Debug.LogWarning( "Vungle ad was asked to show, but AdPostGameData doesn't have valid data" );

				SafeSendEvent( NoAdShownEvent, EventArgs.Empty );
			}
		}
	}
}
