/*
 * Turns a game request to spawn a ball into a timed sequence: after the requested delay it
 * announces the spawn, runs this object's presentation effects and broadcasts vortex spin,
 * scale-up and, one second later, scale-down events, while the ball is created at this position
 * 0.75 seconds after the warp starts. A game reset stops every pending step.
 */
using UnityEngine;
using System.Collections;
using System;
using Lanviria;

namespace Evsaria 
{
	public class BallSpawner : MonoBehaviour 
	{
		public delegate void BallSpawnerEventHandler<T>( T args_ );
		public static event BallSpawnerEventHandler<EventArgs> SpawnStartedEvent;
		public static event BallSpawnerEventHandler<EventArgsFloat> SpinVortexEffectEvent;
		public static event BallSpawnerEventHandler<EventArgsFloat> ScaleUpVortexEffectEvent;
		public static event BallSpawnerEventHandler<EventArgsFloat> ScaleDownVortexEffectEvent;

		/// <summary>
		/// Invoking only a non-null delegate keeps events with no subscribers from throwing.
		/// </summary>
		protected void SafeSendEvent<T>( BallSpawnerEventHandler<T> event_, T args_ )
		{
			if ( event_ != null )
				event_( args_ );
		}

		private void OnEnable()
		{
			Game.RequestingSpawnBallEvent += HandleRequestingSpawnBallEvent;
			Game.ResetEvent += HandleGameResetEvent;
		}

		private void OnDisable()
		{
			Game.RequestingSpawnBallEvent -= HandleRequestingSpawnBallEvent;
			Game.ResetEvent -= HandleGameResetEvent;
		}

		void HandleRequestingSpawnBallEvent ( EventArgsFloat args_ )
		{
			StartCoroutine( DelayShowWarp( args_.f, 0.75f ) );
		}

		private void HandleGameResetEvent( EventArgs args_ )
		{
			GameReset();
		}

		private void GameReset()
		{
			// Stopping every coroutine cancels pending warps, spawns and ramp-downs, so no ball
			// appears after a reset.
			StopAllCoroutines();
		}

		private IEnumerator DelayShowWarp( float warpDelay_, float spawnDelay_ )
		{
			yield return new WaitForSeconds( warpDelay_ );
			SafeSendEvent( SpawnStartedEvent, EventArgs.Empty );
			// The total duration returned by the effects is passed on as the vortex spin time.
			float totalDuration = Lanviria.PresentationEffect.TriggerAll( gameObject );
			StartCoroutine( DelaySpawnBall( spawnDelay_ ) );
			SafeSendEvent( SpinVortexEffectEvent, new EventArgsFloat( totalDuration ) );
			SafeSendEvent( ScaleUpVortexEffectEvent, new EventArgsFloat( 0.2166666666f ) );
			StartCoroutine( DelayRampDownVortexEffect( 1 ) );
		}

		private IEnumerator DelaySpawnBall( float spawnDelay_ )
		{
			yield return new WaitForSeconds( spawnDelay_ );
			Game.instance.ball = Ball.Create( transform.position );
		}

		private IEnumerator DelayRampDownVortexEffect( float delay_ )
		{
			yield return new WaitForSeconds( delay_ );
			SafeSendEvent( ScaleDownVortexEffectEvent, new EventArgsFloat( 0.35f ) );
		}
	}
}
