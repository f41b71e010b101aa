/*
 * Pooled label effect for the all-pins-collected bonus. Create takes an object from the pool,
 * reparents it and leaves it Off until a Trigger call. When the pool is full it logs a warning and
 * returns null.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
public class HudGuiEffectAllPinsCollectedBonus : HudGuiEffectLabel
{
	public static HudGuiEffectAllPinsCollectedBonus Create(GameObject prefab_, Transform parent_)
	{
		HudGuiEffectAllPinsCollectedBonus hudGuiEffectAllPinsCollectedBonus = null;
		GameObject gameObject = ObjectPoolController.Instantiate(prefab_);
		if (gameObject != null)
		{
			hudGuiEffectAllPinsCollectedBonus = gameObject.GetComponent<HudGuiEffectAllPinsCollectedBonus>();
			Helpers.Reparent(hudGuiEffectAllPinsCollectedBonus.transform, parent_);
			hudGuiEffectAllPinsCollectedBonus.ChangeState(State.Off);
		}
		else
		{
			Helpers.LogWarning("No more room in HudGuiEffectAllPinsCollectedBonus pool for new object");
		}
		return hudGuiEffectAllPinsCollectedBonus;
	}
}
}
