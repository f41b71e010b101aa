/*
 * Equips every item ID in itemIDs that the database resolves, adding an InvEquipment component if
 * none exists, each with a random quality and level. The component then removes itself.
 */
using UnityEngine;

/// <summary>
/// This script is strictly for demonstration purposes, and is not attached to the example inventory.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
	public int[] itemIDs;

	void Start ()
	{
		if (itemIDs != null && itemIDs.Length > 0)
		{
			InvEquipment eq = GetComponent<InvEquipment>();
			if (eq == null) eq = gameObject.AddComponent<InvEquipment>();
			int maxQuality = 12;

			for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
			{
				int baseItemID = itemIDs[i];
				InvBaseItem baseItem = InvDatabase.FindByID(baseItemID);

				if (baseItem != null)
				{
					InvGameItem item = new InvGameItem(baseItemID, baseItem);
					// Random.Range on ints excludes the upper bound, so quality is cast from 0
					// through 11.
					item.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
					item.itemLevel = NGUITools.RandomRange(baseItem.minItemLevel, baseItem.maxItemLevel);
					eq.Equip(item);
				}
				else Debug.LogWarning("Can't resolve the item ID of " + baseItemID);
			}
		}
		// Runs even when itemIDs is null or empty, so the component always removes itself after
		// its one pass.
		Destroy(this);
	}
}
