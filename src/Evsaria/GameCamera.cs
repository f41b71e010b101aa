using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Lanviria;

namespace Evsaria
{
	public class GameCamera : MonoBehaviour
	{
		public enum State
		{
			None,
			IntroPan,
			TrackingBall,
			PlayerPan,
		}

		public delegate void GameCameraEventHandler<T>( T args_ );

		public static event GameCameraEventHandler<EventArgs> IntroPanFinishedEvent;

		float m_VerticalPanMax = -1.0f;
		public float verticalPanMax
		{
			get { return m_VerticalPanMax; }
			set { m_VerticalPanMax = value; }
		}

		[SerializeField] float m_VerticalPanMin = -0.5f;
		public float verticalPanMin { get { return m_VerticalPanMin; } }

		public float verticalPanSpan
		{
			get { return m_VerticalPanMax - m_VerticalPanMin; }
		}

		[SerializeField] float m_ZoomSizeMax = 17; // expensive levels need zooming out
		[SerializeField] float m_ZoomInSpeed = 3;
		[SerializeField] float m_ZoomOutSpeed = 6;

		float m_ZoomSizeMin;
		float m_ZoomSizeTarget;
		float m_ZoomParamTarget;

		public float zoomParamTarget
		{
			get { return m_ZoomParamTarget; }
			set { m_ZoomParamTarget = value; }
		}

		public float zoomSizeMin
		{
    		get { return m_ZoomSizeMin; }
		}

		public float zoomSizeMax
		{
			get { return m_ZoomSizeMax; }
		}

		State m_State;

		// set by the balldeployer, timed with throw anims...
		float m_VerticalPanDuration;

		BallSpawner m_BallSpawner;

		TweenPosition m_TweenPosition;

		VortexEffect m_VortextEffect;
		[SerializeField] float m_VortexMaxAngle;
		[SerializeField] float m_VortexMaxSize = 3;
		Vector2 m_VortexMaxRadius;
		[SerializeField] BallSpawnCamera m_BallSpawnCamera;

		protected void SafeSendEvent<T>(GameCameraEventHandler<T> event_, T args_) {
			if (event_ != null)
				event_(args_);
		}

		void OnEnable()
		{
			Game.ShowingMissionEvent += HandleInitEvent;
			Game.ShowingIntroPanEvent += HandleIntroPanEvent;
			Game.ResetEvent += HandleGameResetEvent;
			BallSpawner.SpawnStartedEvent += HandleTrackingBallEvent;
			BallSpawner.SpinVortexEffectEvent += HandleSpinVortexEffectEvent;
			BallSpawner.ScaleUpVortexEffectEvent += HandleScaleUpVortexEffectEvent;
			BallSpawner.ScaleDownVortexEffectEvent += HandleScaleDownVortexEffectEvent;
			HudGuiCameraPan.PlayerPanStartedEvent += HandlePlayerPanStartedEvent;
			HudGuiCameraPan.PlayerPanFinishedEvent += HandlePlayerPanFinishedEvent;
		}

		void OnDisable()
		{
			Game.ShowingMissionEvent -= HandleInitEvent;
			Game.ShowingIntroPanEvent -= HandleIntroPanEvent;
			Game.ResetEvent -= HandleGameResetEvent;
			BallSpawner.SpawnStartedEvent -= HandleTrackingBallEvent;
			BallSpawner.SpinVortexEffectEvent -= HandleSpinVortexEffectEvent;
			BallSpawner.ScaleUpVortexEffectEvent -= HandleScaleUpVortexEffectEvent;
			BallSpawner.ScaleDownVortexEffectEvent -= HandleScaleDownVortexEffectEvent;
			HudGuiCameraPan.PlayerPanStartedEvent -= HandlePlayerPanStartedEvent;
			HudGuiCameraPan.PlayerPanFinishedEvent -= HandlePlayerPanFinishedEvent;
		}

		void HandleInitEvent( EventArgs args_ )
		{
			SetToStartingPosition();
		}

		void HandleIntroPanEvent( EventArgs args_ )
		{
			ChangeState( State.IntroPan );
		}

		void HandleGameResetEvent(EventArgs args_) {
			GameReset();
		}

		void HandleTrackingBallEvent( EventArgs args_ )
		{
			if (m_BallSpawner != null)
				transform.position = new Vector3(0, m_BallSpawner.transform.position.y, transform.position.z);

			ChangeState( State.TrackingBall );
		}

		void HandleSpinVortexEffectEvent(EventArgsFloat args_) {
			// HACK: camera was still flickering towards end of spin
			SetIsDrawingBallLayer(false);
			if (DoesSupportVortex())
				m_VortextEffect.angle = 0f;

      StartCoroutine( SpinVortextEffect(m_VortexMaxAngle, args_.f) );
		}

		// NOTE: duration just reflects balltrigger duration for now
		void HandleScaleUpVortexEffectEvent(EventArgsFloat args_) {
			StartCoroutine( ScaleVortextEffect(m_VortexMaxRadius, args_.f, false) );
		}

		void HandleScaleDownVortexEffectEvent( EventArgsFloat args_ )
		{
			StartCoroutine( ScaleVortextEffect(Vector2.zero, args_.f, true));
		}

		void HandlePlayerPanStartedEvent( EventArgs args_ )
		{
			ChangeState( State.PlayerPan );
		}

		void HandlePlayerPanFinishedEvent( EventArgs args_ )
		{
			ChangeState( State.TrackingBall ); 
		}

		void Awake()
		{
			m_BallSpawner = FindObjectOfType(typeof(BallSpawner)) as BallSpawner;
			if (DoesSupportVortex())
			  m_VortextEffect = GetComponent<VortexEffect>();
			GameReset();
		}

		void Start()
		{
			camera.cullingMask &= ~(1 << (LayerMask.NameToLayer("UI") & 31));
			camera.cullingMask &= ~(1 << (LayerMask.NameToLayer("UIPopupMessage") & 31));
			camera.cullingMask &= ~(1 << (LayerMask.NameToLayer("UIPopupLoading") & 31));
      
			m_ZoomSizeMin = camera.orthographicSize;
			m_ZoomSizeTarget = m_ZoomSizeMin;

			if( LevelSkin.isInstanceValid )
				camera.backgroundColor = LevelSkin.instance.cameraClearColor;

			// preprocess the max vortext effect radius in uv space...
			m_VortexMaxRadius = camera.WorldToViewportPoint(transform.position + new Vector3(m_VortexMaxSize, m_VortexMaxSize, 0)) - new Vector3(0.5f,0.5f,0);

			SetToStartingPosition();
		}

		void Update()
		{
			m_ZoomParamTarget = 0f;
		}

		void LateUpdate()
		{
			// zoom logic
			m_ZoomSizeTarget = m_ZoomParamTarget * (m_ZoomSizeMax - m_ZoomSizeMin) + m_ZoomSizeMin;
			float zoomSpeed = ( m_ZoomSizeTarget > Camera.main.orthographicSize )? m_ZoomOutSpeed: m_ZoomInSpeed;
			float size = Mathf.Lerp( Camera.main.orthographicSize, m_ZoomSizeTarget, Mathf.Clamp01(zoomSpeed * Time.deltaTime) );

			switch (m_State)
			{
				case State.IntroPan:
					if( InputController.instance.isTouchStay )
						m_TweenPosition.duration = m_VerticalPanDuration * 0.25f;
					else
						m_TweenPosition.duration = m_VerticalPanDuration;
					break;

				case State.TrackingBall:
					if (Game.instance.ball != null)
					{
						Ball ball = Game.instance.ball;
						float y = ball.transform.position.y;

						if (Game.instance.ball.isCaptured && !Game.instance.ball.capturerToy.isCameraTracker) {
							y = Game.instance.ball.capturerToy.GetCameraTrackerPos().y;
						}

						if( m_VerticalPanMax > 0 )
						{
							if( size*2 > verticalPanSpan )
							{
								size = verticalPanSpan * 0.5f;
								y = m_VerticalPanMin + size;
							}
							else 
							{
								if( y < (m_VerticalPanMax - size) )
								{
									if( y < ( m_VerticalPanMin + size ) )
									{
										y = m_VerticalPanMin + size;
									}
								}
								else 
								{
									y = (m_VerticalPanMax - size);
								}
							}
						}

						float delta = y - transform.position.y;
						float maxMove = ball.GetCurrentSpeedMax() * Time.deltaTime;
						if( delta > maxMove ) delta = maxMove;
						else if( delta < -maxMove ) delta = -maxMove;

						transform.position = new Vector3( 0, transform.position.y + delta, transform.position.z );
					}
					break;
			}

			Camera.main.orthographicSize = size;
		}

		bool DoesSupportVortex()
		{
#if UNITY_ANDROID && !UNITY_EDITOR // HACK: render textures causing crashes on android
			return false;
#endif
			return SystemInfo.supportsRenderTextures;
		}

		void GameReset()
		{
			if( DoesSupportVortex() )
			{
				m_VortextEffect.enabled = false;
				m_VortextEffect.angle = 0;
				m_VortextEffect.radius = Vector2.zero;
			}
		}

		void SetToStartingPosition()
		{
			float y = m_VerticalPanMax - Camera.main.orthographicSize;
			transform.position = new Vector3(transform.position.x, y, transform.position.z); 
		}

		void OnIntroPanFinish()
		{
			SafeSendEvent( IntroPanFinishedEvent, EventArgs.Empty );
			ChangeState( State.TrackingBall );
		}

		bool ChangeState( State state_ )
		{
			if( m_State != state_ )
			{
				m_State = state_;

				switch( m_State )
				{
					case State.IntroPan:
						float y = m_BallSpawner.transform.position.y;
						float delta = transform.position.y - y;
						if( delta > 0 )
						{
							m_VerticalPanDuration = Mathf.Clamp(delta*0.1f, 0.5f, 10f);
							m_TweenPosition = TweenPosition.Begin( gameObject, m_VerticalPanDuration, new Vector3(transform.position.x, y, transform.position.z) );
							m_TweenPosition.method = UITweener.Method.EaseInOut;
							EventDelegate del = new EventDelegate( this, "OnIntroPanFinish" );
							m_TweenPosition.onFinished.Clear();
							m_TweenPosition.onFinished.Add( del );
						}
						else
						{
							OnIntroPanFinish();
						}
						break;

					case State.TrackingBall:
						break;

					case State.PlayerPan:
						break;
				}

				return true;
			}

			return false;
		}

		bool m_DidBakeBackground = false;
		void OnPostRender()
		{
			// HACK: Bake the background layer to a material
			if( !m_DidBakeBackground )
			{
				BakedBackground bakedBackground = FindObjectOfType(typeof(BakedBackground)) as BakedBackground;
				if( bakedBackground != null )
				{
					m_DidBakeBackground = bakedBackground.Bake();
				}
			}
		}

		IEnumerator SpinVortextEffect(float destAngle_, float duration_) {
			if( DoesSupportVortex() )
			{
				float startingAngle = m_VortextEffect.angle;
				float deltaAngle = destAngle_ - startingAngle;

				float timer = 0;
				while (timer < duration_) {
					timer += Time.deltaTime;
					float param = timer / duration_;
					m_VortextEffect.angle = startingAngle + deltaAngle * param;
					m_VortextEffect.center = camera.WorldToViewportPoint(m_BallSpawner.transform.position);
					yield return new WaitForEndOfFrame();
				}
			}
			else
				yield return new WaitForSeconds(duration_);
		}

		IEnumerator ScaleVortextEffect(Vector2 destRadius_, float duration_, bool isDisableWhenFinished_) {
			if( DoesSupportVortex() )
			{
				m_VortextEffect.enabled = true;

				Vector2 startingRadius = m_VortextEffect.radius;
				Vector2 deltaRadius = destRadius_ - startingRadius;

				float timer = 0;
				while (timer < duration_) {
					timer += Time.deltaTime;
					float param = timer / duration_;
					m_VortextEffect.radius = new Vector2(startingRadius.x + deltaRadius.x * param, startingRadius.y + deltaRadius.y * param);
					yield return new WaitForEndOfFrame();
				}

				if (isDisableWhenFinished_)
				{
					m_VortextEffect.enabled = false;
					SetIsDrawingBallLayer(true);
				}
			}
			else
			{
				yield return new WaitForSeconds(duration_);
				if (isDisableWhenFinished_)
				{
					SetIsDrawingBallLayer(true);
				}
			}
		}

		void SetIsDrawingBallLayer(bool isDrawing_)
		{
			if (isDrawing_) {
				camera.cullingMask |= 1 << (LayerMask.NameToLayer("Ball") & 31);
			} else {
				camera.cullingMask &= ~(1 << (LayerMask.NameToLayer("Ball") & 31));
			}

			m_BallSpawnCamera.gameObject.SetActive(!isDrawing_);
		}
	}
}
