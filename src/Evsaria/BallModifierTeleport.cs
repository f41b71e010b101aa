using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lanviria;

namespace Evsaria
{
	/// <summary>
	/// Ball power-up that hides the ball, tweens it to the highest uncollected collectable pin (or
	/// a game-ending tier-3 collector when no pin qualifies), then restores physics at the
	/// destination.
	/// </summary>
	public class BallModifierTeleport : BallModifier 
	{
		private static readonly string TAG = typeof( BallModifierTeleport ).Name;

		//	PRIVATES
		private TweenPosition m_TweenPosition;
		private GameObject m_DestGob;

		protected override void Awake()
		{
			base.Awake();

			//	set the style so CollectionBallModifier script know what this is
			m_Style = BallModifier.Style.Teleport;
		}
		
		protected void Start()
		{

		}

		/// <summary>
		/// Returns false without starting anything when neither a pin nor a qualifying collector is
		/// found, so the ball is left untouched.
		/// </summary>
		public override bool Trigger()
		{
			m_DestGob = null;

			//	find the green pin in the level that is highest on the tray
			Pin targetPin = null;
			List<Toy> listOfGreenPins = Game.instance.GetPinList( Pin.Style.Green );

			if ( listOfGreenPins != null && listOfGreenPins.Count > 0 ) {
				for ( int i = 0; i < listOfGreenPins.Count; ++i ) {
					if ( PinCompare( (Pin)listOfGreenPins[i], targetPin ) )
						targetPin = (Pin)listOfGreenPins[i];
				}
			}

			//	if there are no green pins (or all of them have been collected), then find any pin at least on the level
			if ( targetPin == null ) {
				// Fallback over every pin; PinCompare still rejects collected and non-collectable
				// styles, so targetPin can remain null.
				listOfGreenPins = Game.instance.GetPinList();

				for ( int i = 0; i < listOfGreenPins.Count; ++i ) {
					if ( PinCompare( (Pin)listOfGreenPins[i], targetPin ) )
						targetPin = (Pin)listOfGreenPins[i];
				}
			}

			//	if there are no pins in the level, then just warp to the disco
			if ( targetPin != null ) {
				m_DestGob = targetPin.gameObject;
				targetPin.SetAsTeleportDestination();
			} else {
				// Takes the first collector that both ends the game and has exitTier 3; if none
				// matches, m_DestGob stays null and Trigger returns false.
				CollectorBucket destCollectorBucket = null;
				List<Toy> listOfCollectors = Game.instance.GetToyList( typeof( CollectorBucket ) );
				for ( int i = 0; i < listOfCollectors.Count; ++i ) {
					destCollectorBucket = (CollectorBucket)listOfCollectors[i];
					if ( destCollectorBucket.isGameEnder && destCollectorBucket.exitTier == 3 ) {
						m_DestGob = destCollectorBucket.gameObject;
						break;
					}
				}
			}

			//	if we found a pin to warp to, then store its position and immediately recall this ball
			if ( m_DestGob != null ) {
				Lanviria.Helpers.Log( TAG + ": Triggered" );
				Game.instance.numBallModifierTeleportUsed++;

				// Physics is switched off for the whole flight so collisions and gravity cannot
				// fight the tween; OnTeleportOutComplete switches it back on.
				m_Ball.ReleaseCapture();	//	release any caputre it may have been caught in
				m_Ball.rigidbody2D.isKinematic = true;
				m_Ball.collider2D.enabled = false;

				//	play the 'out' effect
				Lanviria.PresentationEffect.TriggerAll( m_Ball.gameObject, "TeleportIn" );

				return base.Trigger();
			}

			return false;
		}

		/// <summary>
		/// True when testPin_ is uncollected, has a collectable style index, and sits strictly
		/// higher in world y than currTopPin_ (or currTopPin_ is null). On equal heights the
		/// earlier pin in the list wins.
		/// </summary>
		private bool PinCompare( Pin testPin_, Pin currTopPin_ )
		{
			//	pin must not be collected and must not be a color pin
			if ( !testPin_.isCollected && (int)testPin_.style < Pin.numCollectablePinStyles ) {
				if ( (currTopPin_ == null || currTopPin_.transform.position.y < testPin_.transform.position.y) ) {
					//	would only be top if it is above the existing top or if there is no exisitng top

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets up the tween and the delayed fade-in when the in-effect finishes. For example, with
		/// m_Duration 1.0 the fade-in starts 0.67 s into the tween, about 0.33 s before arrival.
		/// </summary>
		private void OnTeleportInComplete()
		{
			//	show the visuals
			m_TweenPosition = TweenPosition.Begin( m_Ball.gameObject, m_Duration, new Vector3( m_DestGob.transform.position.x, m_DestGob.transform.position.y, m_Ball.transform.position.z ) );
			m_TweenPosition.method = UITweener.Method.EaseInOut;
			//	setup the function it will call when finished
			EventDelegate complete = new EventDelegate( this, "OnTeleportOutComplete" );
			// Cleared first so callbacks from an earlier use of the same tween component don't
			// fire twice.
			m_TweenPosition.onFinished.Clear();
			m_TweenPosition.onFinished.Add( complete );

			//	The TweenPosition effect starts outside the screen. By time we need it to start the FadeIn, it'll be on-screen.
			float delay = m_Duration - 0.33f;
			StartCoroutine( DelayFadeBackIn( delay ) );
		}

		public void Update()
		{
			//	if we have a tween position that is running, then see if we need to update the destination position because it has changed
			if ( m_TweenPosition != null && m_TweenPosition.enabled ) {
				// The destination may move during flight, so the target is re-aimed every frame.
				// The ball's own z is kept so its depth never changes.
				m_TweenPosition.to = new Vector3( m_DestGob.transform.position.x, m_DestGob.transform.position.y, m_Ball.transform.position.z );
			}
		}

		private IEnumerator DelayFadeBackIn( float delay_ )
		{
			yield return new WaitForSeconds( delay_ );
			Lanviria.PresentationEffect.TriggerAll( m_Ball.gameObject, "TeleportOut" );
		}

		/// <summary>
		/// Reached through the tween's onFinished; restores physics before Finished so the ball
		/// resumes play at the destination.
		/// </summary>
		private void OnTeleportOutComplete()
		{
			//	back on now
			m_Ball.rigidbody2D.isKinematic = false;
			m_Ball.collider2D.enabled = true;

			//	done
			Finished();
		}

		protected override void Finished()
		{
			Lanviria.Helpers.Log( TAG + ": Finished" );
			base.Finished();
		}
	}
}
