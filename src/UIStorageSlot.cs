using UnityEngine;

/// <summary>
/// Slot capable of handling a piece of equipment.
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Storage Slot")]
public class UIStorageSlot : UIItemSlot
{
	public UIItemStorage storage;
	public int slot;

	/// <summary>
	/// Item from the equipment that get displayed in this inventory slot.
	/// </summary>

	protected override InvGameItem observedItem
	{
		get
		{
			// The slot number is passed to the storage as is; with no storage, the slot shows as
			// empty.
			return (storage != null) ? storage.GetItem(slot) : null;
		}
	}

	/// <summary>
	/// Replace the item in the equipment.
	/// </summary>

	protected override InvGameItem Replace (InvGameItem item)
	{
		return (storage != null) ? storage.Replace(slot, item) : item;
	}
}
