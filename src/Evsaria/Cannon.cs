/*
 * Holds one ball in a socket, plots its path and shoots it along the cannon's up direction on a
 * touch. CaptureBall takes the ball only if the game switches to the Captured control state.
 * FixedUpdate then pins the ball to the socket, Update waits for the touch, and ReleaseBall
 * restores Default control and physics. m_LockoutBall blocks recapture until the released ball
 * leaves the trigger, a release-capture event arrives or the game resets. Enter, shoot and exit
 * are broadcast as static events.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
	public class Cannon : Toy
	{
		/// <summary>
		/// These hide the Toy events of the same names, so a subscriber must attach to Cannon's own
		/// events to hear from cannons.
		/// </summary>
		public new static event ToyEventHandler< EventArgsToy > EnterEvent;
		public new static event ToyEventHandler< EventArgsToy > ShootEvent;
		public new static event ToyEventHandler< EventArgsToy > ExitEvent;
		
		private Ball m_Ball;
		private Ball m_LockoutBall; // for lockout while staying in trigger
		
		[SerializeField]
		private GameObject m_BallSocket;
		
		[SerializeField]
		private float m_ShootSpeed = 40;
		[SerializeField]
		private string m_SfxCapture;
		[SerializeField]
		private string m_SfxShoot;
		
		private Vector2 m_ShootVelocity;
		
		// FX
		private TrajectoryLine m_TrajectoryLine;

		
		#region Event handling
		protected override void OnEnable()
		{
			base.OnEnable();
			
			Ball.ReleaseCaptureEvent += HandleBallReleaseCaptureEvent;
		}
		
		protected override void OnDisable()
		{
			base.OnDisable();
			
			Ball.ReleaseCaptureEvent -= HandleBallReleaseCaptureEvent;
		}
		
		protected void HandleBallReleaseCaptureEvent( EventArgsBall args_ )
		{
			// ReleaseBall sets the lockout to the released ball, so clearing it has to come after
			// that call.
			ReleaseBall();
			// clear this in case the ball somehow exited and entered the trigger while captured.
			m_LockoutBall = null;
		}
		#endregion
		
		#region Functionality
		private void Awake()
		{
			m_TrajectoryLine = GetComponentInChildren< TrajectoryLine>();
		}
		
		protected override void Start()
		{
			base.Start();
		}
		
		private void FixedUpdate()	// MUST be physics update for kinematics!
		{
			if( m_Ball != null ) {
				m_Ball.SetPlayerControlledPositionRotation( m_BallSocket.transform.position, m_BallSocket.transform.rotation );
				// Recomputed every physics step from the current up vector, so the shot always
				// follows the cannon's present orientation.
				m_ShootVelocity = transform.up * m_ShootSpeed;
			}
		}
		
		private void Update()
		{
			if( m_Ball != null ) {
				m_TrajectoryLine.PlotTrajectory( m_Ball.transform.position, m_ShootVelocity );

				if( InputController.instance.isTouchDown ) {
					ShootBall();
				}
				else {
					// While the cannon waits for a touch, the camera zoom target is held at 0.5 on
					// every frame.
					Game.instance.gameCamera.zoomParamTarget = 0.5f;
				}
			}
		}
		
		private void ShootBall()
		{
			if( m_Ball != null ) {
				// The ball leaves with the velocity from the last physics step, with its spin
				// removed.
				m_Ball.rigidbody2D.velocity = m_ShootVelocity;
				m_Ball.rigidbody2D.angularVelocity = 0;
				new PoolableReference< AudioObject >( AudioController.Play( m_SfxShoot ) );
				SafeSendEvent< EventArgsToy >( ShootEvent, new EventArgsToy( this ) );
				ReleaseBall();
			}
		}
		
		private void ReleaseBall()
		{
			if( m_Ball != null ) {
				Game.instance.ChangeControlState( Game.ControlState.Default );
				m_Ball.capturerToy = null;
				m_Ball.rigidbody2D.isKinematic = false;
				// The released ball becomes the lockout, so it cannot be recaptured while it is
				// still inside the trigger.
				m_LockoutBall = m_Ball;
				m_Ball = null;
				m_TrajectoryLine.isShowing = false;
				SafeSendEvent< EventArgsToy >( ExitEvent, new EventArgsToy( this ) );
			}
		}

		#region Trigger enter/exit
		private void OnTriggerEnter2D( Collider2D other_ )
		{	
			// Ignore trigger events
			if( m_LockoutBall != null ) {
				return;
			}
			
			if( other_.tag == "Ball" ) {
				Ball ball = other_.GetComponent< Ball >();
				CaptureBall( ball );
			}
		}
		
		private void OnTriggerExit2D( Collider2D other_ )
		{
			if( other_.tag == "Ball" && m_LockoutBall != null &&
			   ( other_.gameObject == m_LockoutBall.gameObject ) ) {
				// Ball re-entering the trigger is OK, as long as it exited somehow.
				m_LockoutBall = null;
			}
		}
		#endregion
		
		private void CaptureBall( Ball ball_ )
		{
			// Capture needs a ball that is not KO and an empty cannon. ChangeControlState is
			// evaluated last, so the control state only changes when the other checks pass.
			if( ball_ != null && ! ball_.GetIsKo() && m_Ball == null &&
				Game.instance.ChangeControlState( Game.ControlState.Captured ) ) {
				
				m_Ball = ball_;
				m_LockoutBall = m_Ball;
				m_Ball.capturerToy = this;
				
				// Their trail effect lags a bit behind, and this is cheaper than some other possibilities
				// we explored to fix that
				m_Ball.rigidbody2D.isKinematic = true;
				m_Ball.collider2D.isTrigger = true;
				m_Ball.collider2D.isTrigger = false;
				
				m_TrajectoryLine.isShowing = true;
				new PoolableReference< AudioObject >( AudioController.Play( m_SfxCapture ) );
				SafeSendEvent< EventArgsToy >( EnterEvent, new EventArgsToy( this ) );
			}
		}
		
		protected override void GameReset()
		{
			base.GameReset();
			
			// Reset drops the held ball without calling ReleaseBall, so no control state change
			// and no exit event is sent.
			m_LockoutBall = null;
			m_Ball = null;
			m_TrajectoryLine.isShowing = false;
		}
		#endregion
	}
}
