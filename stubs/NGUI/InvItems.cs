// Stand-in for NGUI's inventory example items: InvBaseItem (an item kind from a database) and InvGameItem (an owned item).
using UnityEngine;

[System.Serializable]
public class InvBaseItem
{
    public enum Slot { None, Weapon, Shield, Body, Shoulders, Bracers, Boots, Trinket }

    public int id16;
    public string name;
    public Slot slot = Slot.None;
    public int minItemLevel = 1;
    public int maxItemLevel = 50;
    public string iconName = "";
    // The prefab an InvAttachmentPoint of this slot shows while the item is equipped.
    public GameObject attachment;
}

public class InvGameItem
{
    // Twelve grades, worst first.
    public enum Quality { Broken, Cursed, Damaged, Worn, Sturdy, Polished, Improved, Crafted, Superior, Enchanted, Epic, Legendary }

    readonly int mBaseItemID;
    readonly InvBaseItem mBaseItem;

    public Quality quality = Quality.Sturdy;
    public int itemLevel = 1;

    public InvGameItem(int id, InvBaseItem bi)
    {
        mBaseItemID = id;
        mBaseItem = bi;
    }

    public InvBaseItem baseItem
    {
        get { return mBaseItem; }
    }

    public string name
    {
        get { return mBaseItem == null ? null : quality + " " + mBaseItem.name; }
    }
}
