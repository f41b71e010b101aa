/*
 * Pooled label effect for the goal-pins bonus that adds a title above the score text. Create works
 * like the other effect factories and logs a warning and returns null when the pool is full.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
public class HudGuiEffectGoalPinsCollectedBonus : HudGuiEffectLabel
{
	[SerializeField]
	private UILabel m_TitleLabel;

	public static HudGuiEffectGoalPinsCollectedBonus Create(GameObject prefab_, Transform parent_)
	{
		HudGuiEffectGoalPinsCollectedBonus hudGuiEffectGoalPinsCollectedBonus = null;
		GameObject gameObject = ObjectPoolController.Instantiate(prefab_);
		if (gameObject != null)
		{
			hudGuiEffectGoalPinsCollectedBonus = gameObject.GetComponent<HudGuiEffectGoalPinsCollectedBonus>();
			Helpers.Reparent(hudGuiEffectGoalPinsCollectedBonus.transform, parent_);
			hudGuiEffectGoalPinsCollectedBonus.ChangeState(State.Off);
		}
		else
		{
			Helpers.LogWarning("No more room in HudGuiEffectGoalPinsCollectedBonus pool for new object");
		}
		return hudGuiEffectGoalPinsCollectedBonus;
	}

	/// <summary>
	/// Sets the title first. The inherited Trigger then writes the score label, positions the
	/// effect and shows it.
	/// </summary>
	public void Trigger(Vector3 trackingNguiPos_, string titleText_, string scoreText_)
	{
		m_TitleLabel.text = titleText_;
		Trigger(trackingNguiPos_, scoreText_);
	}
}
}
