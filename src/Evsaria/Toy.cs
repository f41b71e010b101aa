/*
 * Base for playfield toys. While enabled it routes Game.ResetEvent to the overridable GameReset.
 * During play it registers with Game in Start, and it unregisters on destroy if the Game instance
 * is still valid. Subclasses that override these Unity methods must call base to keep this
 * behaviour.
 */
using System;
using UnityEngine;

using Lanviria;

namespace Evsaria
{
	public abstract class Toy : MonoBehaviour
	{
		//
		// Public types..
		//

		public delegate void ToyEventHandler<T>( T args_ );


		//
		// Members..
		//

		public bool ftueShow		{ get { return m_FtueShow; } }

		/// <summary>
		/// Defaults to true; the point a camera tracker uses comes from GetCameraTrackerPos.
		/// </summary>
		public bool isCameraTracker	{ get { return m_IsCameraTracker; } }


		//
		// Protected methods..
		//

		protected void SafeSendEvent<T>( ToyEventHandler<T> event_, T args_ ) { if ( event_ != null ) event_( args_ ); } 


		//
		// Editor fields..
		//

		[SerializeField]
		protected GameObject		m_TouchZoneGob;

		[SerializeField]
		private bool				m_FtueShow = false;

		[SerializeField]
		private bool				m_IsCameraTracker = true;


		//
		// Unity methods..
		//

		protected virtual void OnEnable()
		{
			Game.ResetEvent += HandleGameResetEvent;
		}

		protected virtual void OnDisable()
		{
			Game.ResetEvent -= HandleGameResetEvent;
		}

		private void HandleGameResetEvent( EventArgs args_ )
		{
			GameReset();
		}

		protected virtual void Start()
		{
			// Registration is skipped when Start runs outside play mode.
			if ( Application.isPlaying )
			{
				RegisterWithGame();
			}
		}

		protected virtual void GameReset()
		{
		}

		protected virtual void OnDestroy()
		{
			// The validity check avoids touching Game.instance once it is gone, for example at
			// teardown.
			if ( Game.isInstanceValid && Application.isPlaying )
			{
				UnregisterWithGame();
			}
		}

		protected virtual void RegisterWithGame()
		{
			Game.instance.RegisterToy( this );
		}

		protected virtual void UnregisterWithGame()
		{
			Game.instance.UnregisterToy( this );
		}


		//
		// Public methods..
		//

		public virtual Vector2 GetCameraTrackerPos()
		{
			return this.transform.position;
		}
	}
}
