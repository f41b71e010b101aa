/*
 * Pooled label effect for point popups. Create takes an instance from the pool, reparents it under
 * the given transform and sets it Off; when the pool is full it logs a warning and returns null.
 */
using UnityEngine;
using Lanviria;

namespace Evsaria
{
public class HudGuiEffectPoints : HudGuiEffectLabel
{
	public static HudGuiEffectPoints Create(GameObject prefab_, Transform parent_)
	{
		HudGuiEffectPoints hudGuiEffectPoints = null;
		GameObject gameObject = ObjectPoolController.Instantiate(prefab_);
		if (gameObject != null)
		{
			hudGuiEffectPoints = gameObject.GetComponent<HudGuiEffectPoints>();
			Helpers.Reparent(hudGuiEffectPoints.transform, parent_);
			hudGuiEffectPoints.ChangeState(State.Off);
		}
		else
		{
			Helpers.LogWarning("No more room in HudGuiEffectPoints pool for new object");
		}
		return hudGuiEffectPoints;
	}
}
}
