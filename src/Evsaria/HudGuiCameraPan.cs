/*
 * Drives a HUD slider that both shows and controls the game camera's vertical pan. While Showing,
 * Update moves the slider to match the camera. While ShowingInteraction, which starts when
 * HudGuiCameraPanSlider reports a press, Update moves the camera to follow the slider. Entering or
 * leaving slingshot, spin flinger, flypaper and cannon ranges shows or hides the slider, and
 * resets and game over hide it. Static events announce when a pan starts and finishes.
 */
using System;
using UnityEngine;

namespace Evsaria
{
public class HudGuiCameraPan : MonoBehaviour
{
	public enum State
	{
		None,
		Hidden,
		Showing,
		ShowingInteraction
	}

	public delegate void HudGuiCameraPanEventHandler<T>(T args_);

	public static event HudGuiCameraPanEventHandler<EventArgs> PlayerPanStartedEvent;

	public static event HudGuiCameraPanEventHandler<EventArgs> PlayerPanFinishedEvent;

	private State m_State;

	[SerializeField]
	private UIAnchor m_Anchor;

	private GameCamera m_GameCamera;

	[SerializeField]
	private UISlider m_Slider;

	/// <summary>
	/// Alpha the slider fades toward while it is shown.
	/// </summary>
	[SerializeField]
	private float m_MaxAlpha = 0.35f;

	/// <summary>
	/// Rate per second used by UpdateAlpha to close the gap to m_MaxAlpha.
	/// </summary>
	private float m_FadeSpeed = 2f;

	protected void SafeSendEvent<T>(HudGuiCameraPanEventHandler<T> event_, T args_)
	{
		if (event_ != null)
		{
			event_(args_);
		}
	}

	private void OnEnable()
	{
		Game.ResetEvent += HandleHideEvent;
		Game.ShowingGameOverEvent += HandleHideEvent;
		Slingshot.EnterSlingshotRangeEvent += HandleShowEvent;
		Slingshot.ExitSlingshotRangeEvent += HandleCancelInteractionEvent;
		SpinFlinger.EnterEvent += HandleShowEvent;
		SpinFlinger.ExitEvent += HandleCancelInteractionEvent;
		Flypaper.EnterEvent += HandleShowEvent;
		Flypaper.ExitEvent += HandleCancelInteractionEvent;
		Cannon.EnterEvent += HandleShowEvent;
		Cannon.ExitEvent += HandleCancelInteractionEvent;
	}

	private void OnDisable()
	{
		Game.ResetEvent -= HandleHideEvent;
		Game.ShowingGameOverEvent -= HandleHideEvent;
		Slingshot.EnterSlingshotRangeEvent -= HandleShowEvent;
		Slingshot.ExitSlingshotRangeEvent -= HandleCancelInteractionEvent;
		SpinFlinger.EnterEvent -= HandleShowEvent;
		SpinFlinger.ExitEvent -= HandleCancelInteractionEvent;
		Flypaper.EnterEvent -= HandleShowEvent;
		Flypaper.ExitEvent -= HandleCancelInteractionEvent;
		Cannon.EnterEvent -= HandleShowEvent;
		Cannon.ExitEvent -= HandleCancelInteractionEvent;
	}

	private void HandleShowEvent(EventArgs args_)
	{
		// Only a hidden slider is reset to transparent and shown. A show event during Showing or a
		// drag leaves it alone, so the fade does not restart.
		if (m_State == State.Hidden)
		{
			m_Slider.alpha = 0f;
			ChangeState(State.Showing);
		}
	}

	private void HandleHideEvent(EventArgs args_)
	{
		// A drag cut short by a reset or game over still finishes its pan for listeners.
		if (m_State == State.ShowingInteraction)
		{
			SafeSendEvent(PlayerPanFinishedEvent, EventArgs.Empty);
		}
		ChangeState(State.Hidden);
	}

	private void HandleCancelInteractionEvent(EventArgs args_)
	{
		// Reports the pan as finished even if no drag was in progress, then hides.
		SafeSendEvent(PlayerPanFinishedEvent, EventArgs.Empty);
		ChangeState(State.Hidden);
	}

	private void HandleGameResetEvent(EventArgs args_)
	{
		ChangeState(State.Hidden);
	}

	private void Start()
	{
		// The main camera must carry a GameCamera; Update reads its pan limits every frame.
		m_GameCamera = Camera.main.GetComponent<GameCamera>();
		ChangeState(State.Hidden);
	}

	private void Update()
	{
		if (m_State == State.Showing || m_State == State.ShowingInteraction)
		{
			// The camera centre ranges from verticalPanMin plus half the view height, over
			// panRange, so the view stays inside the pan span. Example: min 0, orthographic size 5
			// and span 30 give minCentreY 5 and panRange 20, so a camera at y 15 puts the slider
			// at 0.5.
			float minCentreY = m_GameCamera.verticalPanMin + m_GameCamera.camera.orthographicSize;
			float panRange = m_GameCamera.verticalPanSpan - m_GameCamera.camera.orthographicSize * 2f;
			if (m_State == State.Showing)
			{
				m_Slider.value = (m_GameCamera.transform.position.y - minCentreY) / panRange;
				UpdateAlpha();
			}
			else if (m_State == State.ShowingInteraction)
			{
				// This is the inverse of the Showing mapping. With the numbers above, slider 0.25
				// puts the camera at y 10; x and z are kept.
				m_GameCamera.transform.position = new Vector3(m_GameCamera.transform.position.x, panRange * m_Slider.value + minCentreY, m_GameCamera.transform.position.z);
				UpdateAlpha();
			}
		}
	}

	private void UpdateAlpha()
	{
		// Moves alpha a share of the remaining gap each frame, so it eases toward m_MaxAlpha; at
		// 60 frames per second that share is about 0.033. The clamp keeps a long frame from
		// overshooting.
		m_Slider.alpha = Mathf.Lerp(m_Slider.alpha, m_MaxAlpha, Mathf.Clamp01(m_FadeSpeed * Time.deltaTime));
	}

	/// <summary>
	/// Called on press. The event is raised before the switch that hands control of the camera to
	/// the slider.
	/// </summary>
	public void InteractionStarted()
	{
		SafeSendEvent(PlayerPanStartedEvent, EventArgs.Empty);
		ChangeState(State.ShowingInteraction);
	}

	/// <summary>
	/// Called on release. The switch back to Showing makes the slider follow the camera again.
	/// </summary>
	public void InteractionFinished()
	{
		SafeSendEvent(PlayerPanFinishedEvent, EventArgs.Empty);
		ChangeState(State.Showing);
	}

	private bool ChangeState(State state_)
	{
		if (m_State != state_)
		{
			m_State = state_;
			switch (m_State)
			{
			case State.Hidden:
				NGUITools.SetActive(m_Anchor.gameObject, false);
				break;
			case State.Showing:
				NGUITools.SetActive(m_Anchor.gameObject, true);
				break;
			case State.ShowingInteraction:
				// No visibility change, so the anchor keeps the state it already had.
				break;
			}
			return true;
		}
		return false;
	}
}
}
