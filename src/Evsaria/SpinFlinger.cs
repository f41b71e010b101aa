/*
 * Holds a ball that touches the spinning core at a socket that turns with the core, draws the
 * predicted launch path, and throws the ball outward when the player touches. SpinFlingerCore
 * reports collisions to CaptureBall, which switches Game to the Captured control state and makes
 * the ball kinematic. From then on, FixedUpdate pins the ball to the socket and Update redraws the
 * trajectory and waits for a touch. FlingBall sets the launch velocity and then calls ReleaseBall,
 * which restores the Default control state. A non-null m_Ball is the only marker of the captured
 * state, and every path that lets the ball go clears it.
 */
using System;
using UnityEngine;

using Lanviria;

namespace Evsaria
{
	/// <summary>
	/// A spinning mechanism that, once you tap on it, sends the ball aimed as it
	/// spins.
	/// </summary>
	public class SpinFlinger : Toy
	{
		/// <summary>
		/// These are static, so subscribers hear from every SpinFlinger. EnterEvent fires once a
		/// capture succeeds, and ExitEvent fires from ReleaseBall.
		/// </summary>
		public static event ToyEventHandler<EventArgsToy>	EnterEvent;
		public static event ToyEventHandler<EventArgsToy>	ExitEvent;


		//
		// Editor fields..
		//

		private GameObject							m_BallSocket;

		/// <summary>
		/// This speed is read only in Awake, where it is handed to the Spin2D that is added to the
		/// core, so changing it later has no effect.
		/// </summary>
		[SerializeField]
		private float								m_SpinSpeed				= 100.0f;

		/// <summary>
		/// This is the base launch speed, which ComputeVelocity multiplies by the ball's current
		/// speed scalar.
		/// </summary>
		[SerializeField]
		private float								m_FlingSpeed			= 30.0f;


		//
		// Prefab fields..
		//

		protected SpinFlingerCore					m_SpinFlingerCore		= null;

		private TrajectoryLine						m_TrajectoryLine		= null;


		//
		// Regular fields..
		//

		private Ball								m_Ball					= null;

		/// <summary>
		/// Its radius sets how far from the core's centre the ball is held.
		/// </summary>
		private CircleCollider2D					m_CircleCollider2D		= null;

		[SerializeField]
		private String								m_SfxAttach;

		[SerializeField]
		private String								m_SfxRotate;

		/// <summary>
		/// Handle to the rotate sound started by CaptureBall, which is stopped by ReleaseBall or
		/// GameReset.
		/// </summary>
		private PoolableReference<AudioObject>		m_SfxRotatePoolableReference;

		[SerializeField]
		private String								m_SfxLaunch;

		/// <summary>
		/// Where the ball was at capture. GetCameraTrackerPos returns this point, and it is kept
		/// after release.
		/// </summary>
		private Vector2								m_BallEnterPos;


		//
		// Unity methods..
		//

		protected override void OnEnable()
		{
			base.OnEnable();
			// The event args are not checked, so any ball's release-capture event drops whatever
			// ball this flinger holds. ReleaseBall does nothing when it holds none.
			Ball.ReleaseCaptureEvent += HandleBallReleaseCaptureEvent;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Ball.ReleaseCaptureEvent -= HandleBallReleaseCaptureEvent;
		}

		protected void HandleBallReleaseCaptureEvent(EventArgsBall args_)
		{
			ReleaseBall();
		}

		public void Awake()
		{
			// The core must be found before the Spin2D is added and the socket is parented under
			// it.
			m_TrajectoryLine		= GetComponentInChildren<TrajectoryLine>();
			m_SpinFlingerCore		= GetComponentInChildren<SpinFlingerCore>();
			m_CircleCollider2D		= GetComponentInChildren<CircleCollider2D>();

			Spin2D _spin2D = m_SpinFlingerCore.gameObject.AddComponent<Spin2D>();
			_spin2D.SetSpeed( m_SpinSpeed );

			m_BallSocket = new GameObject();
			m_BallSocket.name = "BallSocket";
			// Because the socket is a child of the spinning core, it orbits with it, and the ball
			// follows the socket.
			m_BallSocket.transform.parent = m_SpinFlingerCore.transform;
		}

		private void FixedUpdate()
		{
			if ( m_Ball != null )
			{
				// The pose is written every physics step because the kinematic ball is not moved
				// by physics while held.
				m_Ball.SetPlayerControlledPositionRotation( m_BallSocket.transform.position, m_BallSocket.transform.rotation );
			}
		}

		private void Update()
		{
			if ( m_Ball != null )
			{
				// A ball that is knocked out is dropped, not thrown.
				if ( m_Ball.GetIsKo() )
				{
					ReleaseBall();
				}
				else
				{
					// The path is redrawn every frame because the aim turns with the core.
					Vector2 _velocity = ComputeVelocity();
					m_TrajectoryLine.PlotTrajectory( m_Ball.transform.position, _velocity );

					if ( Game.instance.controlState == Game.ControlState.Captured )
					{
						// Swipe input is cleared on every frame that a ball is held in the
						// Captured state.
						InputController.instance.ResetSwipe();
						// Any touch fires the ball unless isTouchToyOnly is set; in that case the
						// touch must hit m_TouchZoneGob.
						if ( InputController.instance.isTouchDown
							&& ( ( Main.instance.isTouchToyOnly && InputController.instance.IsGobInTouchHits( m_TouchZoneGob ) )
								|| !Main.instance.isTouchToyOnly ) )
						{
							FlingBall();
						}
						else
						{
							Game.instance.gameCamera.zoomParamTarget = 0.5f;
						}
					}
				}
			}
		}


		//
		// Public methods..
		//

		public void CaptureBall( Ball ball_ )
		{
			// OnCollisionStay2D calls this repeatedly, so the m_Ball == null guard turns every
			// call after a successful capture into a no-op.
			if ( ball_ != null && !ball_.GetIsKo() && m_Ball == null )
			{
				// If Game refuses the change, nothing is altered, and the core's next stay
				// collision tries again.
				if ( Game.instance.ChangeControlState( Game.ControlState.Captured ) )
				{
					m_Ball = ball_;
					m_Ball.capturerToy = this;
					m_Ball.rigidbody2D.isKinematic = true;
					m_Ball.collider2D.isTrigger = true;
					m_Ball.collider2D.isTrigger = false;

					// The socket sits on the ring in the core's local frame. The offset is
					// flattened to XY, normalized, rotated back by the core's rotation, and scaled
					// to the ring radius plus the ball radius plus 0.02. For example, with an
					// unscaled core rotated 90°, a ring radius of 1 and a ball radius of 0.25, a
					// ball directly to the right gives the local direction (0,-1,0) and a local
					// position of (0,-1.27,0).
					Vector3 _positionDifference = m_Ball.transform.position - m_SpinFlingerCore.transform.position;
					_positionDifference.z = 0.0f;
					_positionDifference = Quaternion.Inverse( m_SpinFlingerCore.transform.rotation ) * Vector3.Normalize( _positionDifference );
					float _ringToBallDistance = m_CircleCollider2D.radius + m_Ball.radius + 0.02f;
					m_BallSocket.transform.localPosition = _positionDifference * _ringToBallDistance;
					m_BallSocket.transform.rotation = m_Ball.transform.rotation;

					m_TrajectoryLine.isShowing = true;

					m_Ball.SetPlayerControlledPositionRotation( m_BallSocket.transform.position, m_BallSocket.transform.rotation );

					// The attach clip's length, or 0 when no attach sound object is returned, is
					// passed as _offset to the rotate sound's Play call.
					var _poolableReference = new PoolableReference<AudioObject>( AudioController.Play( m_SfxAttach ) );
					float _offset = 0.0f;
					if ( _poolableReference.Get() != null )
					{
						_offset = _poolableReference.Get().clipLength;
					}
					m_SfxRotatePoolableReference = new PoolableReference<AudioObject>( AudioController.Play( m_SfxRotate, 1.0f, _offset, 0.0f ) );

					m_BallEnterPos = m_Ball.transform.position;

					SafeSendEvent<EventArgsToy>( EnterEvent, new EventArgsToy( this ) );
				}
			}
		}

		private void FlingBall()
		{
			if ( m_Ball != null )
			{
				// The velocity is set while the ball is still kinematic; ReleaseBall then hands it
				// back to physics.
				m_Ball.rigidbody2D.velocity = ComputeVelocity();
				m_Ball.rigidbody2D.angularVelocity = 0.0f;
				// The launch sound is not kept, so nothing stops it on release.
				new PoolableReference<AudioObject>( AudioController.Play( m_SfxLaunch ) );
				ReleaseBall();
			}
		}

		private void ReleaseBall()
		{
			if ( m_Ball != null )
			{
				// The result of the state change is ignored, so the ball is released even if Game
				// refuses the change.
				Game.instance.ChangeControlState( Game.ControlState.Default );
				m_Ball.capturerToy = null;
				m_Ball.rigidbody2D.isKinematic = false;
				m_Ball = null;
				m_TrajectoryLine.isShowing = false;
				if ( m_SfxRotatePoolableReference.Get() != null )
				{
					m_SfxRotatePoolableReference.Get().Stop();
					// Clearing the handle lets GameReset's null check skip it afterwards.
					m_SfxRotatePoolableReference = null;
				}

				SafeSendEvent<EventArgsToy>( ExitEvent, new EventArgsToy( this ) );
			}
		}

		private Vector2 ComputeVelocity()
		{
			// The direction runs outward from the flinger's own centre through the ball. For
			// example, with the ball offset by (1,1), m_FlingSpeed 30 and a scalar of 1, the
			// velocity is about (21.2, 21.2).
			Vector3 _difference = m_Ball.transform.position - transform.position;
			Vector2 _velocity = new Vector2( _difference.x, _difference.y );
			_velocity = _velocity.normalized * m_FlingSpeed * m_Ball.GetCurrentSpeedScalar();
			return _velocity;
		}

		protected override void GameReset()
		{
			base.GameReset();
			// Reset drops the ball without restoring its physics state or sending ExitEvent, but
			// stops the rotate loop that its capture started.
			if ( m_SfxRotatePoolableReference != null && m_SfxRotatePoolableReference.Get() != null )
			{
				m_SfxRotatePoolableReference.Get().Stop();
				m_SfxRotatePoolableReference = null;
			}
			m_Ball = null;
			m_TrajectoryLine.isShowing = false;
		}

		public override Vector2 GetCameraTrackerPos()
		{
			// Unlike the base Toy, this returns the point of capture rather than the flinger's
			// position.
			return m_BallEnterPos;
		}
	}
}
