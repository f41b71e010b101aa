/*
 * Catches a ball that touches the paper slowly enough, holds it beside the paper and lets the
 * player fire it off horizontally. A child FlypaperCore passes each contact step to CheckStuck.
 * CheckStuck decides whether the ball sticks, asks Game for the Captured control state, and places
 * a socket object that FixedUpdate copies onto the ball every physics step. While a ball is held,
 * Update draws the trajectory and fires on a tap, or on a swipe or A/D key release toward the
 * ball's side. ShootBall sets the velocity, and ReleaseBall restores control and physics.
 */
using UnityEngine;

namespace Evsaria
{
///! @addtogroup PlayerToy
///! @{
public class Flypaper : Dogbone
{
	/// <summary>
	/// The held ball, or null when nothing is held; FixedUpdate, Update, ShootBall and ReleaseBall
	/// all test it.
	/// </summary>
	private Ball m_Ball;
	/// <summary>
	/// Child object built in Start; its pose is where the held ball is kept.
	/// </summary>
	private GameObject m_BallSocket;

	[SerializeField]
	private string m_SfxAttach;
	[SerializeField]
	private string m_SfxDetach;

	[SerializeField]
	private float m_StickSpeed = 10f;

	[SerializeField]
	private float m_ShootSpeed = 20f;

	/// <summary>
	/// Set in CheckStuck to plus or minus m_ShootSpeed along world x, signed by the side the ball
	/// stuck on.
	/// </summary>
	private Vector2 m_ShootVelocity;

	private TrajectoryLine m_TrajectoryLine;

	//-------------------------------------------------------------------------
	public static event ToyEventHandler<EventArgsToy> EnterEvent;
	public static event ToyEventHandler<EventArgsToy> ExitEvent;
	
	//-------------------------------------------------------------------------
	protected override void OnEnable() 
	{ 
		base.OnEnable(); 
		// Paired with the removal in OnDisable, so a disabled paper stops answering the static
		// event.
		Ball.ReleaseCaptureEvent += HandleBallReleaseCaptureEvent;
	}

	//-------------------------------------------------------------------------
	protected override void OnDisable() 
	{ 
		base.OnDisable(); 
		Ball.ReleaseCaptureEvent -= HandleBallReleaseCaptureEvent;
	}

	//-------------------------------------------------------------------------
	protected void HandleBallReleaseCaptureEvent(EventArgsBall args_)
	{
		// Any ball's release-capture event reaches every enabled paper; ReleaseBall does nothing
		// on papers that hold no ball.
		ReleaseBall();
	}
	
	//-------------------------------------------------------------------------
	protected void Awake()
	{
		// Update, CheckStuck, ReleaseBall and GameReset all use this line without a null check.
		m_TrajectoryLine = GetComponentInChildren<TrajectoryLine>();
	}

	//-------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();

		if (Application.isPlaying)
		{
			m_BallSocket = new GameObject("BallSocket");
			m_BallSocket.transform.parent = transform;
		}
	}
	
	//-------------------------------------------------------------------------
	protected void FixedUpdate()
	{
		if (m_Ball != null)
		{
			// Runs every physics step so the kinematic ball stays on the socket.
			m_Ball.SetPlayerControlledPositionRotation(	m_BallSocket.transform.position, 
														m_BallSocket.transform.rotation);
		}
	}
	
	//-------------------------------------------------------------------------
	protected override void Update()
	{
		base.Update();
		
		if (Application.isPlaying && m_Ball != null)
		{
			// Tap mode: any touch fires; otherwise the camera zoom target is reset.
			if(Main.instance.isFlypaperTap){
				m_TrajectoryLine.PlotTrajectory(m_Ball.transform.position, m_ShootVelocity);

				if(InputController.instance.isTouchDown){
					ShootBall();
				}else{
					Game.instance.gameCamera.zoomParamTarget = 0.5f;
				}

			}else{

				m_TrajectoryLine.PlotTrajectory(m_Ball.transform.position, m_ShootVelocity);

				// Swipe mode: a swipe, or releasing A or D, gives the push direction.
				if (InputController.instance.isSwipe || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.D))
				{
					Vector2 swipeDirection;
					if(InputController.instance.isSwipe){
						swipeDirection = (Vector2)InputController.instance.GetVectorFromTouchDownToTouchUp();
					}else if(Input.GetKeyUp(KeyCode.A)){
						swipeDirection = -Vector2.right;
					}else{
						swipeDirection = Vector2.right;
					}

					Vector2 socketWorldDirection = (Vector2) (m_Ball.transform.position - transform.position);
					
					// Fires only toward the ball's own side. For example, a ball left of the paper
					// (x < 0) with key A gives (-1, 0), the same sign, so DoThruster runs. A zero
					// x on either vector never matches.
					if ((socketWorldDirection.x < 0 && swipeDirection.x < 0) || (socketWorldDirection.x > 0 && swipeDirection.x > 0))
					{
						if (m_Ball.DoThruster(swipeDirection, false))
						{
							ShootBall();							
						}
					
					}else{
						Game.instance.gameCamera.zoomParamTarget = 0.5f;
					}
				}else{
					Game.instance.gameCamera.zoomParamTarget = 0.5f;
				}				
			}	
		}
	}
	
	//-------------------------------------------------------------------------
	private void ShootBall()
	{
		if (m_Ball != null)
		{
			// Velocity is set before ReleaseBall makes the body dynamic, and spin is cleared.
			m_Ball.rigidbody2D.velocity = m_ShootVelocity;
			m_Ball.rigidbody2D.angularVelocity = 0;
		
			ReleaseBall();
		}	
	}
	
	//-------------------------------------------------------------------------
	private void ReleaseBall()
	{
		if (m_Ball != null)
		{
			Game.instance.ChangeControlState(Game.ControlState.Default);
			m_Ball.capturerToy = null;
			m_Ball.rigidbody2D.isKinematic = false;
			// Cleared so FixedUpdate and Update stop driving the ball.
			m_Ball = null;
			
			m_TrajectoryLine.isShowing = false;
			
			new PoolableReference<AudioObject>(AudioController.Play(m_SfxDetach));
			
			SafeSendEvent(ExitEvent, new EventArgsToy(this));
		}
	}
	
	//-------------------------------------------------------------------------
	public void CheckStuck(Collider2D collider_)
	{
		if (collider_.tag == "Ball")
		{
			Ball ball = collider_.GetComponent<Ball>();
			if (ball != null)
			{
				float ballMaxSpeed = ball.GetCurrentSpeedMax();
				// Squared speeds are compared with sqrMagnitude so no square root is needed.
				ballMaxSpeed *= ballMaxSpeed;
				
				float stickSpeed = m_StickSpeed * m_StickSpeed;
				
				float diffBallAndStickSpeed = ballMaxSpeed - stickSpeed;
				
				// 1 when the ball moves along the paper's right axis, 0 when it moves across it; a
				// zero velocity normalizes to zero, so dot is 0.
				float dot = Mathf.Abs(Vector2.Dot(transform.right, ball.rigidbody2D.velocity.normalized));
				
				// Threshold is stick² + dot·(max² − stick²). With stick 10, max 30 and dot 0.5 it
				// is 100 + 0.5·800 = 500, so speeds below about 22.4 stick.
				if (ball.rigidbody2D.velocity.sqrMagnitude < stickSpeed + (dot * diffBallAndStickSpeed))
				{
					// Capture goes ahead only if Game accepts the state change; otherwise the
					// check repeats on the next contact step.
					if(Game.instance.ChangeControlState(Game.ControlState.Captured)){

						m_Ball = ball;
						m_Ball.capturerToy = this;
						m_Ball.rigidbody2D.isKinematic = true;
						m_Ball.collider2D.isTrigger = true;
						m_Ball.collider2D.isTrigger = false;
						
						Vector3 localBallPosition = transform.InverseTransformPoint(m_Ball.transform.position);
						
						// Puts the ball just outside the box edge on its own side (half width +
						// radius + 0.02), keeping its local y.
						float x = (m_BoxCollider.size.x * 0.5f) + m_Ball.radius + 0.02f;
						
						if (localBallPosition.x < 0)
							x = -x;
						localBallPosition.x = x;
						
						// Only the side sign survives normalizing, e.g. x = -0.6 with speed 20
						// gives (-20, 0).
						m_ShootVelocity = new Vector2(localBallPosition.x, 0);
						m_ShootVelocity.Normalize();
						m_ShootVelocity *= m_ShootSpeed;

						
						m_TrajectoryLine.isShowing = true;
						
						localBallPosition = transform.TransformPoint(localBallPosition);
						m_BallSocket.transform.position = localBallPosition;
						m_BallSocket.transform.rotation = m_Ball.transform.rotation;
						
						new PoolableReference<AudioObject>(AudioController.Play(m_SfxAttach));
						
						SafeSendEvent(EnterEvent, new EventArgsToy(this));
					}
				}					
			}
		}
	}
	
	//-------------------------------------------------------------------------
	protected override void GameReset()
	{
		base.GameReset();
		
		// Drops the reference and hides the line without the ReleaseBall steps: no state change,
		// sound or ExitEvent.
		m_Ball = null;
		m_TrajectoryLine.isShowing = false;
	}


}
///! @}
}
