using UnityEngine;
using Vectrosity;
using Evsaria;

namespace Evsaria {
	public class Slingshot : Toy {
		//---------
		//Game Events
		//---------	
		public static event ToyEventHandler<EventArgsSlingshot> EnterSlingshotRangeEvent;
		public static event ToyEventHandler<EventArgsSlingshot> ExitSlingshotRangeEvent;

		//---------
		//Game Data
		//---------
		private float m_PullDist;
		public float maxPullDist {
			get { return m_MaxPullDist; }
		}
		public float pullDist {
			get { return m_PullDist; }
		}

		private float m_PullPosLocal = 0f;

		//---------
		//Scene Data
		//---------
		[SerializeField]
		private float m_MaxPullDist = 4f;
		[SerializeField]
		private float m_ShotSpeedMin = 11f;
		[SerializeField]
		private float m_ShotSpeedMax = 40f;
		protected Collider2D m_MidLeftChainCollider;
		protected Collider2D m_CenterChainCollider;
		protected Collider2D m_MidRightChainCollider;
		protected Collider2D m_LeftAnchorCollider; //Reference for left collider in the currently-enabled slingshot stage animation clip
		protected Collider2D m_RightAnchorCollider; //Reference for right collider in the currently-enabled slingshot stage animation clip
		[SerializeField]
		protected GameObject m_LeftAnchorVisualsGob;
		[SerializeField]
		protected GameObject m_RightAnchorVisualsGob;
		protected float m_ResetLayerTimer = -1f; //Hackfix thing. When we release the ball, we need to wait a bit for the level rotation to kick in and move the ball out of the way before we actually start colliding with it again.
		protected RaycastHit2D[] m_PullRaycastHits = new RaycastHit2D[1];
		protected bool m_IsPlayerControlled;
		protected Ball m_Ball;
		protected int m_BallInRangeRefCount;
		private bool m_BallCollidedWithChain;
		private Vector3 m_StartTouchPos;
		private int m_CurrStage = -1;

		[SerializeField]
		private SlingshotStage[] m_Stages;

		//New Spline Rendering
		private int m_WireSegmentsCount = 13;
		private float m_WireThickness = 12f;
		private Vector3[] m_WirePoints;
		protected VectorLine m_WireLine;
		[SerializeField]
		private Material m_WireMaterial;
		protected GameObject m_WireShadowGob;
		[SerializeField]
		private Material m_WireShadowMaterial;
		private MeshFilter m_WireShadowMeshFilter;

		[SerializeField]
		private string m_SfxPull;
		[SerializeField]
		private string m_SfxLaunch;

		private TrajectoryLine m_TrajectoryLine;

		//------------
		//Methods
		//------------
		protected override void OnEnable() {
			base.OnEnable();

			m_WireLine.active = true;

			Ball.DeathEvent += HandleBallDeathEvent;
			BallModifier.TriggeredEvent += HandleBallModifierTriggeredEvent;
		}

		protected override void OnDisable() {
			base.OnDisable();

			m_WireLine.active = false;
			m_TrajectoryLine.isShowing = false;

			Ball.DeathEvent -= HandleBallDeathEvent;
			BallModifier.TriggeredEvent -= HandleBallModifierTriggeredEvent;
		}

		protected void HandleBallDeathEvent(EventArgsBall args_) {
			ClearBallInRangeRefCount();
		}

		protected void HandleBallModifierTriggeredEvent(EventArgsBallModifier args_) {
			//We have consumed a teleporter
			if (m_Ball != null && args_.ball == m_Ball && m_Ball.GetIsTeleporting()) {
				ClearBallInRangeRefCount();
			}
		}

		protected void Awake() {
			base.Start();

			Lanviria.Helpers.SetLayerRecursively(transform, LayerMask.NameToLayer("Slingshot"));

			//Disabling all the slingshot stages, then enabling the first one
			DisableAllStages();
			SetToStage(0);

			m_WirePoints = new Vector3[]{m_LeftAnchorCollider.transform.position, m_LeftAnchorCollider.transform.position, m_LeftAnchorCollider.transform.position, m_LeftAnchorCollider.transform.position, m_RightAnchorCollider.transform.position};
			m_WireLine = new VectorLine("SlingshotWire", new Vector3[m_WireSegmentsCount], m_WireMaterial, m_WireThickness, LineType.Continuous);
			m_WireLine.joins = Joins.Weld;
			m_WireLine.continuousTexture = true;
			m_WireLine.vectorObject.transform.position = new Vector3(m_WireLine.vectorObject.transform.position.x, m_WireLine.vectorObject.transform.position.y, m_WireLine.vectorObject.transform.position.z - 1f);
			//For some reason the shadow projection doesn't really work here
			m_WireShadowGob = new GameObject("SlingshotWireShadow");
			m_WireShadowGob.transform.parent = m_WireLine.vectorObject.transform;
			m_WireShadowGob.transform.localPosition = new Vector3(0.09f, -0.22f, 0.1f);
			MeshRenderer rendererReceiver = m_WireShadowGob.AddComponent<MeshRenderer>();
			rendererReceiver.material = m_WireShadowMaterial;
			m_WireShadowMeshFilter = m_WireShadowGob.AddComponent<MeshFilter>();

			m_TrajectoryLine = GetComponent<TrajectoryLine>();
		}

		protected virtual void Update() {
			if (m_ResetLayerTimer > 0f) {
				m_ResetLayerTimer -= Time.deltaTime;
				if (m_ResetLayerTimer <= 0f) {
					Lanviria.Helpers.SetLayerRecursively(transform, LayerMask.NameToLayer("Slingshot"));
					m_ResetLayerTimer = -1f;
				}
			}

			if (InputController.instance.touchCount > 0) {
				//Check for initial input
				if (InputController.instance.isTouchDown || InputController.instance.isTouchStay) {
					if (m_Ball != null) {
						//Checks to see if the hit we got it the dedicated touch area. If touch area not in use, will check anywhere.
						if ((Main.instance.isTouchToyOnly && InputController.instance.IsGobInTouchHits(m_TouchZoneGob)) || !Main.instance.isTouchToyOnly) {

							//Do a bunch of player-controlled intialization
							if (Game.instance.ChangeControlState(Game.ControlState.Captured)) {
								m_Ball.capturerToy = this;
								m_Ball.rigidbody2D.isKinematic = true;
								m_StartTouchPos = InputController.instance.touchPos;
								SetIsPlayerControlled(true);
							}
						}
					}
				}

				//Do player-controlled ops for that touch
				if (m_Ball != null && m_IsPlayerControlled) {
					Vector3 pullWorldPos = Lanviria.Helpers.GetPlaneTouchPosition(new Vector3(InputController.instance.touchPos.x, InputController.instance.touchPos.y, 0f), Vector3.forward);
					Vector3 startWorldPos = Lanviria.Helpers.GetPlaneTouchPosition(new Vector3(m_StartTouchPos.x, m_StartTouchPos.y, 0f), Vector3.forward);

					Vector3 pullLocalPos = transform.InverseTransformPoint(pullWorldPos);
					Vector3 startLocalPos = transform.InverseTransformPoint(startWorldPos);

					// Clamps the drag so it can never move above where the touch started; only
					// downward and sideways pulls count.
					if (pullLocalPos.y > startLocalPos.y) {
						pullLocalPos.y = startLocalPos.y;
						pullWorldPos = transform.TransformPoint(pullLocalPos);
					}

					Vector3 pullVec = pullWorldPos - startWorldPos;
					m_PullDist = pullVec.magnitude;
					Vector3 aimWorldDir;

					//Normalize, clamp
					if (m_PullDist <= 0f) {
						aimWorldDir = Vector3.up;
						m_PullDist = 0f;
					}
					else {
						aimWorldDir = pullVec / m_PullDist;
						if (m_PullDist > m_MaxPullDist) {
							m_PullDist = m_MaxPullDist;
						}
					}

					//Check for hit collision around this local position
					float pullWorldOffsetForDetect = 0.9f;
					// The rest position sits one ball radius plus 0.9 below the launcher origin in
					// local space, so a zero pull still leaves the ball clear of the chain.
					Vector3 ballLocalPos = new Vector3(0f, -(m_Ball.radius + pullWorldOffsetForDetect), 0f);
					Vector3 aimLocalDir = transform.InverseTransformDirection(aimWorldDir);
					Vector3 pullLocalPosRaw = ballLocalPos + aimLocalDir * m_PullDist;
					// Points from the pull point back toward the launcher origin, so the ball is
					// placed one radius on the launcher side of the pull point and fires toward
					// the origin.
					Vector3 ballToPull = -pullLocalPosRaw;
					Vector3 ballToPullDir = ballToPull.normalized;
					Vector3 pulledBallLocalPos = pullLocalPosRaw + ballToPullDir * m_Ball.radius;

					Vector3 ballWorldPos = transform.TransformPoint(pulledBallLocalPos);
					pullWorldPos = transform.TransformPoint(pullLocalPosRaw);
					Vector3 ballWorldDir = transform.TransformDirection(ballToPullDir);

					if (ballToPull.sqrMagnitude > 0f) {
						int rayHits = Physics2D.LinecastNonAlloc(transform.position, pullWorldPos, m_PullRaycastHits, ~((1 << LayerMask.NameToLayer("Slingshot")) | (1 << LayerMask.NameToLayer("SlingshotOff")) | (1 << LayerMask.NameToLayer("Ball"))));
						if (rayHits > 0) {
							//#9749: Fix z position
							pullWorldPos = new Vector3(m_PullRaycastHits[0].point.x, m_PullRaycastHits[0].point.y, pullWorldPos.z);
							ballWorldPos = pullWorldPos + ballWorldDir * m_Ball.radius;
						}
					}

					m_Ball.SetPlayerControlledPosition(ballWorldPos);

					//NewSpline-> we must have 5 spline nodes: the anchors at the ends, the pull point in the middle, and 2 nodes wrapping around the ball
					m_WirePoints[0] = m_LeftAnchorCollider.transform.position;
					m_WirePoints[1] = UpdatePlayerControlledMidSplineNodePositionType4(m_LeftAnchorCollider.transform.position, pullWorldPos, ballWorldPos, ballWorldDir, false);
					m_WirePoints[2] = pullWorldPos;
					m_WirePoints[3] = UpdatePlayerControlledMidSplineNodePositionType4(m_RightAnchorCollider.transform.position, pullWorldPos, ballWorldPos, ballWorldDir, true);
					m_WirePoints[4] = m_RightAnchorCollider.transform.position;

					//Apply center chain collider position
					m_CenterChainCollider.transform.position = pullWorldPos;

					//Calculate launch velocity, assign to trajectory line
					float pullPercent = m_PullDist / m_MaxPullDist;
					float remapRange = GetCurrentShotSpeedMax() - m_ShotSpeedMin;
					float launchSpeed = pullPercent*remapRange + m_ShotSpeedMin;
					Vector3 launchVelocity = ballWorldDir * launchSpeed;
					Vector2 launchVelocity2D = new Vector2(launchVelocity.x, launchVelocity.y);
					m_TrajectoryLine.PlotTrajectory(ballWorldPos, launchVelocity);

					// Zoom goes from 0.5 at no pull to 1.0 at full pull; the in-range check below
					// can override it back to 0.5 in the same frame.
					Game.instance.gameCamera.zoomParamTarget = 0.5f + (m_PullDist/m_MaxPullDist)*0.5f;

					//Launch on release
					if (InputController.instance.isTouchUp) {
						LaunchBall(launchVelocity2D);
					}
				}
			}

			//Always reset our touch end state if we're player-controlled.
			//(The true issue is that InputController has no idea about who's checking for touch input, so one of our Update()s
			//could NEVER check the end state. In fact, sometimes we process after the Game object, and so would never see the touch end state.
			//This fixes that issue, where the game controls actually work now.
			//If we got to this code, it means InputController didn't check touch input in this frame, because there was no input.
			if (m_IsPlayerControlled) {
				// Runs every frame while pulling, even without touches, so the touch-up state is
				// cleared even when another Update consumed input first.
				InputController.instance.ResetSwipe();
			}

			//Zoom in if our Ball has entered range
			if (m_BallInRangeRefCount > 0) {
				Game.instance.gameCamera.zoomParamTarget = 0.5f;
			}
		}

		protected virtual void LaunchBall(Vector2 velocity2D_) {
			PoolableReference<AudioObject> audioObjectRef = new PoolableReference<AudioObject>(AudioController.Play(m_SfxLaunch));

			m_Ball.rigidbody2D.velocity = velocity2D_;

			ReleaseBall();
		}

		protected virtual void ReleaseBall() {
			Game.instance.ChangeControlState(Game.ControlState.Default);
			m_Ball.capturerToy = null;
			m_Ball.rigidbody2D.isKinematic = false;

			ClearBallInRangeRefCount();

			SetIsPlayerControlled(false);

			// Advances one stage per shot; SetToStage ignores indexes past the last stage, so the
			// final stage stays active.
			SetToStage(m_CurrStage+1);
		}

		private void LateUpdate() {
			if (!m_IsPlayerControlled) {
				// Offsets the mid nodes along each collider's right axis by 0.075 of the center
				// scale so the idle wire bows slightly around the chain.
				float n2Delta = 0f;
				n2Delta = m_CenterChainCollider.transform.localScale.x*0.3f*0.25f;

				m_WirePoints[0] = m_LeftAnchorCollider.transform.position;
				m_WirePoints[1] = m_MidLeftChainCollider.transform.position + m_MidLeftChainCollider.transform.right*n2Delta;
				m_WirePoints[2] = m_CenterChainCollider.transform.position;
				m_WirePoints[3] = m_MidRightChainCollider.transform.position + -m_MidRightChainCollider.transform.right*n2Delta;
				m_WirePoints[4] = m_RightAnchorCollider.transform.position;
			}

			// The wire has 13 points, so the spline is sampled into 12 segments to fill it
			// exactly.
			m_WireLine.MakeSpline(m_WirePoints, m_WireSegmentsCount-1);
			// Line width scales with screen height relative to the authored height so the wire
			// keeps the same apparent thickness.
			float scalingFactor = Screen.height / EvsariaHelpers.authoredScreenHeight;
			m_WireLine.lineWidth = scalingFactor * m_WireThickness;
			m_WireLine.Draw3D();
			m_WireShadowMeshFilter.mesh = m_WireLine.mesh;
		}

		private void SetIsPlayerControlled(bool value_) {
			m_IsPlayerControlled = value_;
			m_TrajectoryLine.isShowing = value_;

			// Moving to the SlingshotOff layer stops the chain from colliding with the ball while
			// it is dragged.
			if (value_) {
				Lanviria.Helpers.SetLayerRecursively(transform, LayerMask.NameToLayer("SlingshotOff"));

				PoolableReference<AudioObject> audioObjectRef = new PoolableReference<AudioObject>(AudioController.Play(m_SfxPull));
			}
			else {
				// On release the layer is restored only after 0.25 seconds, giving the ball time
				// to move clear before the chain collides with it again.
				m_ResetLayerTimer = 0.25f;
			}
		}

		//------------
		//External Calls
		//------------
		public void BallCollidedWithChain(Ball ball_) {
			m_BallCollidedWithChain = true;
			// The ball is only captured if it is already in range; a collision that arrives before
			// the trigger is remembered for when it enters.
			if (m_BallInRangeRefCount > 0) {
				m_Ball = ball_;
			}
		}
		public void UpdateBallInRangeRefCount(int change_, Ball ball_) {
			if (ball_ != null) {
				int refCountBefore = m_BallInRangeRefCount;

				//Apply range watch
				m_BallInRangeRefCount += change_;
				// The count never goes negative, so an exit without a matching enter (e.g. after a
				// clear) is absorbed.
				if (m_BallInRangeRefCount < 0) {
					m_BallInRangeRefCount = 0;
				}

				//Apply slingshot effect if we've captured a ball
				//Don't apply slingshot effect if we're currently pulling a ball
				if (!m_IsPlayerControlled) {
					//Bubble up events if we're respective of the ball
					if (refCountBefore <= 0 && m_BallInRangeRefCount > 0) {
						if (m_BallCollidedWithChain) {
							m_Ball = ball_;
						}

						this.SafeSendEvent<EventArgsSlingshot>(EnterSlingshotRangeEvent, new EventArgsSlingshot(this));
					}
					else if (refCountBefore > 0 && m_BallInRangeRefCount <= 0) {
						m_Ball = null;
						m_BallCollidedWithChain = false;

						this.SafeSendEvent<EventArgsSlingshot>(ExitSlingshotRangeEvent, new EventArgsSlingshot(this));
					}
				}
			}
		}

		protected void ClearBallInRangeRefCount() {
			m_BallInRangeRefCount = 0;
			// The exit event only fires when a ball was captured, so clearing an empty launcher is
			// silent.
			if (m_Ball) {
				m_BallCollidedWithChain = false;

				this.SafeSendEvent<EventArgsSlingshot>(ExitSlingshotRangeEvent, new EventArgsSlingshot(this));
			}
			m_Ball = null;
		}

		protected override void GameReset() {
			base.GameReset();

			ClearBallInRangeRefCount();
			m_Ball = null;
			SetIsPlayerControlled(false);
			SetToStage(0);
		}

		protected void DisableAllStages() {
			for (int i = 0; i < m_Stages.Length; i++) {
				m_Stages[i].DisableStage();
			}
		}
		protected void SetToStage(int stage_) {
			if (stage_ >= 0 && stage_ < m_Stages.Length && stage_ != m_CurrStage) {
				//New, use current stage box collider positions to set next stage's box collider positions (this will apply a delta between stages)

				if (m_CurrStage >= 0 && m_CurrStage < m_Stages.Length) {
					// The new stage copies the old stage's chain collider positions, so the chain
					// shape carries over between stages.
					m_Stages[stage_].EnableStage(m_Stages[m_CurrStage].chainColliders);
					m_Stages[m_CurrStage].DisableStage();
				}
				else {
					m_Stages[stage_].EnableStage(null);
				}

				m_CurrStage = stage_;

				// Cached colliders must follow the active stage; wire drawing and chain updates
				// read these every frame.
				m_MidLeftChainCollider = m_Stages[m_CurrStage].chainColliders[0];
				m_CenterChainCollider = m_Stages[m_CurrStage].chainColliders[1];
				m_MidRightChainCollider = m_Stages[m_CurrStage].chainColliders[2];

				m_LeftAnchorCollider = m_Stages[m_CurrStage].leftAnchorCollider;
				m_RightAnchorCollider = m_Stages[m_CurrStage].rightAnchorCollider;

				m_LeftAnchorVisualsGob.transform.position = m_Stages[m_CurrStage].leftAnchorCollider.transform.position;
				m_RightAnchorVisualsGob.transform.position = m_Stages[m_CurrStage].rightAnchorCollider.transform.position;
			}
		}
		private float type4FudgeWidth = 0f;
		private float type4FudgeHeight = 0.55f;
		private Vector3 UpdatePlayerControlledMidSplineNodePositionType4(Vector3 anchorWorldPos_, Vector3 pullWorldPos_, Vector3 worldBallPos_, Vector3 aimWorldDir_, bool isRight_) {
			//Then get node position
			Vector3 retPosition = Vector3.zero;
			// The node is pushed 0.55 toward the anchor and sideways by one ball radius, so the
			// wire wraps around the ball edge.
			Vector3 anchorToBall = anchorWorldPos_ - worldBallPos_;
			Vector3 anchorToBallDir = anchorToBall.normalized;
			Vector3 z = Vector3.forward;
			Vector3 tangent = Vector3.Cross(anchorToBallDir, z);
			Vector3 tangentDelta = tangent*(m_Ball.radius+type4FudgeWidth);
			if (!isRight_) {
				tangentDelta = -tangentDelta;
			}
			retPosition = worldBallPos_ + anchorToBallDir*type4FudgeHeight + tangentDelta;
			return retPosition;
		}

		private float GetCurrentShotSpeedMax() {
			//We vary this based on the scale of the ball
			if (m_Ball != null) {
				// Maximum shot speed scales with the captured ball's speed scalar; with no ball
				// the base maximum is used.
				return m_Ball.GetCurrentSpeedScalar()*m_ShotSpeedMax;
			}
			else {
				return m_ShotSpeedMax;
			}
		}
	}
}
