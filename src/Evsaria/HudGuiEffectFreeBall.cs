/*
 * Pooled label effect for the free-ball notice. Create reparents a pooled instance and leaves it
 * Off; it returns null, without a warning, when the pool has none.
 */
using UnityEngine;

namespace Evsaria
{
public class HudGuiEffectFreeBall : HudGuiEffectLabel
{
	public static HudGuiEffectFreeBall Create(GameObject prefab_, Transform parent_)
	{
		HudGuiEffectFreeBall hudGuiEffectFreeBall = null;
		GameObject gameObject = ObjectPoolController.Instantiate(prefab_);
		if (gameObject != null)
		{
			hudGuiEffectFreeBall = gameObject.GetComponent<HudGuiEffectFreeBall>();
			Lanviria.Helpers.Reparent(hudGuiEffectFreeBall.transform, parent_);
			hudGuiEffectFreeBall.ChangeState(State.Off);
		}
		return hudGuiEffectFreeBall;
	}
}
}
