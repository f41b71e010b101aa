// Stand-in for NGUI's inventory example InvDatabase: the item kinds of one database, found by a 32-bit id (database id << 16 | item id).
using System.Collections.Generic;
using UnityEngine;

public class InvDatabase : MonoBehaviour
{
    static readonly List<InvDatabase> mList = new List<InvDatabase>();

    public int databaseID;
    public List<InvBaseItem> items = new List<InvBaseItem>();

    // The enabled databases, first enabled first.
    public static List<InvDatabase> list
    {
        get { return mList; }
    }

    protected void OnEnable()
    {
        mList.Add(this);
    }

    protected void OnDisable()
    {
        mList.Remove(this);
    }

    public static InvBaseItem FindByID(int id32)
    {
        int dbID = id32 >> 16;
        int itemID = id32 & 0xFFFF;
        foreach (InvDatabase db in mList)
        {
            if (db.databaseID != dbID) continue;
            foreach (InvBaseItem item in db.items)
                if (item != null && item.id16 == itemID) return item;
        }
        return null;
    }
}
