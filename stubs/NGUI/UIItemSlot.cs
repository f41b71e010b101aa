// Stand-in for NGUI's inventory example UIItemSlot and UIItemStorage: a clickable slot that shows its item and swaps it with the carried one; a storage of items by slot index.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIItemSlot : MonoBehaviour
{
    // The item picked up by a click and carried to the next slot clicked.
    static InvGameItem mCarried;

    public UISprite icon;
    public UILabel label;

    InvGameItem mShown;

    protected abstract InvGameItem observedItem { get; }

    protected abstract InvGameItem Replace(InvGameItem item);

    protected void OnClick()
    {
        if (mCarried != null) mCarried = Replace(mCarried);
        else if (observedItem != null) mCarried = Replace(null);
    }

    protected void Update()
    {
        InvGameItem item = observedItem;
        if (item == mShown) return;
        mShown = item;
        InvBaseItem bi = item != null ? item.baseItem : null;
        if (icon != null)
        {
            icon.spriteName = bi != null ? bi.iconName : null;
            icon.enabled = bi != null;
        }
        if (label != null) label.text = item != null ? item.name : "";
    }
}

public class UIItemStorage : MonoBehaviour
{
    public int maxItemCount = 8;

    readonly List<InvGameItem> mItems = new List<InvGameItem>();

    public InvGameItem GetItem(int slot)
    {
        return (slot >= 0 && slot < mItems.Count) ? mItems[slot] : null;
    }

    // Puts item in the slot and returns the previous one; a slot out of range hands the item back.
    public InvGameItem Replace(int slot, InvGameItem item)
    {
        if (slot < 0 || slot >= maxItemCount) return item;
        while (mItems.Count <= slot) mItems.Add(null);
        InvGameItem prev = mItems[slot];
        mItems[slot] = item;
        return prev;
    }
}
