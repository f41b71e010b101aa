using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This script is strictly for demonstration purposes, and is not attached to the example inventory.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
	public InvEquipment equipment;

	void OnClick ()
	{
		if (equipment == null) return;
		// Items are drawn only from the first database in InvDatabase.list; if it has no items,
		// the equipment is left unchanged.
		List<InvBaseItem> items = InvDatabase.list[0].items;
		if (items.Count == 0) return;
		int maxQuality = 12;

		int randomIndex = Random.Range(0, items.Count);
		InvBaseItem item = items[randomIndex];
		InvGameItem gi = new InvGameItem(randomIndex, item);
		gi.quality = (InvGameItem.Quality)Random.Range(0, maxQuality);
		gi.itemLevel = NGUITools.RandomRange(item.minItemLevel, item.maxItemLevel);
		equipment.Equip(gi);
	}
}
