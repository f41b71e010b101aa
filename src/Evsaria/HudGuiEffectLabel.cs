/*
 * Adds a text label to HudGuiEffect. Each Trigger overload turns the label on and sets its text
 * before positioning and showing. OnDestroy hides the label again, skipping it if it is already
 * gone.
 */
using UnityEngine;

namespace Evsaria
{
public abstract class HudGuiEffectLabel : HudGuiEffect
{
	[SerializeField]
	protected UILabel m_Label;

	public void Trigger(GameObject trackingWorldGob_, string text_)
	{
		m_Label.gameObject.SetActive(true);
		m_Label.text = text_;
		Trigger(trackingWorldGob_);
	}

	public void Trigger(Vector3 trackingNguiPos_, string text_)
	{
		m_Label.gameObject.SetActive(true);
		m_Label.text = text_;
		Trigger(trackingNguiPos_);
	}

	private void OnDestroy()
	{
		if (m_Label != null)
		{
			m_Label.gameObject.SetActive(false);
		}
	}
}
}
