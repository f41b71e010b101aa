// Stand-in for NGUI's inventory example InvEquipment: one item per slot; equipping shows the item's prefab at the matching attachment points.
using System.Reflection;
using UnityEngine;

public class InvEquipment : MonoBehaviour
{
    InvGameItem[] mItems = new InvGameItem[System.Enum.GetValues(typeof(InvBaseItem.Slot)).Length];

    // Puts the item in its own slot; returns the item it replaced.
    public InvGameItem Equip(InvGameItem item)
    {
        if (item == null || item.baseItem == null) return item;
        return Replace(item.baseItem.slot, item);
    }

    // Puts item (or nothing, for null) in slot and returns the previous one; an item of another
    // slot is handed back unchanged.
    public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item)
    {
        if (slot == InvBaseItem.Slot.None) return item;
        if (item != null && (item.baseItem == null || item.baseItem.slot != slot)) return item;
        InvGameItem prev = mItems[(int)slot];
        mItems[(int)slot] = item;
        Attach(slot, item != null ? item.baseItem.attachment : null);
        return prev;
    }

    public InvGameItem GetItem(InvBaseItem.Slot slot)
    {
        return mItems[(int)slot];
    }

    // InvAttachmentPoint is the example's script that sits with the game's; stand-ins don't name
    // the game's classes, so its slot and Attach are reached by name.
    void Attach(InvBaseItem.Slot slot, GameObject prefab)
    {
        foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
        {
            System.Type type = mb.GetType();
            if (type.Name != "InvAttachmentPoint") continue;
            FieldInfo slotField = type.GetField("slot");
            if (slotField == null || (InvBaseItem.Slot)slotField.GetValue(mb) != slot) continue;
            type.GetMethod("Attach").Invoke(mb, new object[] { prefab });
        }
    }
}
