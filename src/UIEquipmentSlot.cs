using UnityEngine;

/// <summary>
/// Slot capable of handling a piece of equipment.
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Equipment Slot")]
public class UIEquipmentSlot : UIItemSlot
{
	public InvEquipment equipment;
	public InvBaseItem.Slot slot;

	/// <summary>
	/// Item from the equipment that get displayed in this inventory slot.
	/// </summary>

	protected override InvGameItem observedItem
	{
		get
		{
			return (equipment != null) ? equipment.GetItem(slot) : null;
		}
	}

	/// <summary>
	/// Replace the item in the equipment.
	/// </summary>

	protected override InvGameItem Replace (InvGameItem item)
	{
		// With no equipment assigned, the item is handed back, so nothing is placed in this slot.
		return (equipment != null) ? equipment.Replace(slot, item) : item;
	}
}
