/*
 * Moves a reward icon and its quantity label from one NGUI screen point to another. Create hides
 * the container and every sprite. Trigger stores the path and the reward. PlayEffect then runs, at
 * once or after a delay: it shows the sprite for the reward's style, writes the quantity, starts
 * an eased tween and enters Showing.
 */
using System.Collections;
using UnityEngine;
using Lanviria;

namespace Evsaria
{
public class HudGuiEffectExitReward : HudGuiEffectLabel
{
	[SerializeField]
	private UISprite m_EnergySprite;

	[SerializeField]
	private UISprite m_CoinSprite;

	[SerializeField]
	private UISprite m_FireSprite;

	[SerializeField]
	private UISprite m_TeleportSprite;

	[SerializeField]
	private UISprite m_VacuumSprite;

	/// <summary>
	/// Seconds the tween takes from start to destination.
	/// </summary>
	[SerializeField]
	private float m_FlyDuration = 0.5f;

	private TweenPosition m_TweenPosition;

	private Vector3 m_StartPos;

	private Vector3 m_DestPos;

	private ExitReward m_ExitReward;

	public static HudGuiEffectExitReward Create(GameObject prefab_, Transform parent_)
	{
		HudGuiEffectExitReward hudGuiEffectExitReward = null;
		GameObject gameObject = ObjectPoolController.Instantiate(prefab_);
		if (gameObject != null)
		{
			hudGuiEffectExitReward = gameObject.GetComponent<HudGuiEffectExitReward>();
			Helpers.Reparent(hudGuiEffectExitReward.transform, parent_);
			hudGuiEffectExitReward.ChangeState(State.Off);
			hudGuiEffectExitReward.m_EffectsContainerGob.SetActive(false);
			hudGuiEffectExitReward.m_EnergySprite.gameObject.SetActive(false);
			hudGuiEffectExitReward.m_CoinSprite.gameObject.SetActive(false);
			hudGuiEffectExitReward.m_FireSprite.gameObject.SetActive(false);
			hudGuiEffectExitReward.m_TeleportSprite.gameObject.SetActive(false);
			hudGuiEffectExitReward.m_VacuumSprite.gameObject.SetActive(false);
		}
		else
		{
			Helpers.LogWarning("No more room in HudGuiEffectExitReward pool for new object");
		}
		return hudGuiEffectExitReward;
	}

	public void Trigger(Vector3 startNguiPos_, Vector3 destNguiPos_, float delay_, ExitReward exitReward_)
	{
		m_StartPos = startNguiPos_;
		m_DestPos = destNguiPos_;
		m_ExitReward = exitReward_;
		// Activated first because a coroutine cannot start on an inactive object. The sprites and
		// container stay hidden until PlayEffect, so nothing shows during the delay.
		base.gameObject.SetActive(true);
		if (delay_ <= 0f)
		{
			PlayEffect();
		}
		else
		{
			StartCoroutine(DelayEffect(delay_));
		}
	}

	private IEnumerator DelayEffect(float delay_)
	{
		yield return new WaitForSeconds(delay_);
		PlayEffect();
	}

	private void PlayEffect()
	{
		// A style not listed here shows no sprite, but the label is still shown.
		switch (m_ExitReward.style)
		{
		case ExitReward.Style.Energy:
			NGUITools.SetActive(m_EnergySprite.gameObject, true);
			break;
		case ExitReward.Style.Coin:
			NGUITools.SetActive(m_CoinSprite.gameObject, true);
			break;
		case ExitReward.Style.Fire:
			NGUITools.SetActive(m_FireSprite.gameObject, true);
			break;
		case ExitReward.Style.Teleport:
			NGUITools.SetActive(m_TeleportSprite.gameObject, true);
			break;
		case ExitReward.Style.Vacuum:
			NGUITools.SetActive(m_VacuumSprite.gameObject, true);
			break;
		}
		NGUITools.SetActive(m_Label.gameObject, true);
		// A quantity of 3 gives "x3".
		m_Label.text = "x" + m_ExitReward.quantity;
		base.transform.position = m_StartPos;
		m_TweenPosition = TweenPosition.Begin(base.gameObject, m_FlyDuration, m_DestPos);
		m_TweenPosition.method = UITweener.Method.EaseInOut;
		// Leaves the tween with no finish callbacks, so nothing runs when it reaches the
		// destination.
		m_TweenPosition.onFinished.Clear();
		ChangeState(State.Showing);
	}

	/// <summary>
	/// Empty so the base Update does not overwrite the position the tween is driving.
	/// </summary>
	protected override void UpdatePosition()
	{
	}

	protected override bool ChangeState(State state_)
	{
		if (m_State != state_)
		{
			m_State = state_;
			switch (m_State)
			{
			case State.Off:
				NGUITools.SetActive(base.gameObject, false);
				NGUITools.SetActive(m_EffectsContainerGob, false);
				break;
			case State.Showing:
				// The object is already active from Trigger, so only the container is switched on
				// here.
				m_EffectsContainerGob.SetActive(true);
				TriggerAllEffects();
				break;
			}
			return true;
		}
		return false;
	}
}
}
