/*
 * Pooled label effect for requirement notices. Create reparents a pooled instance under the given
 * parent and switches it Off; it returns null, without a warning, when the pool yields no object.
 */
using UnityEngine;

namespace Evsaria
{
public class HudGuiEffectRequirement : HudGuiEffectLabel
{
	public static HudGuiEffectRequirement Create(GameObject prefab_, Transform parent_)
	{
		HudGuiEffectRequirement hudGuiEffectRequirement = null;
		GameObject gameObject = ObjectPoolController.Instantiate(prefab_);
		if (gameObject != null)
		{
			hudGuiEffectRequirement = gameObject.GetComponent<HudGuiEffectRequirement>();
			Lanviria.Helpers.Reparent(hudGuiEffectRequirement.transform, parent_);
			hudGuiEffectRequirement.ChangeState(State.Off);
		}
		return hudGuiEffectRequirement;
	}
}
}
