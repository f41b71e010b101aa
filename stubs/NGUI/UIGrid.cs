// Stand-in for NGUI's UIGrid: lays its active children out in cells, row by row or column by column.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool sorted;

    protected void Start()
    {
        Reposition();
    }

    public void Reposition()
    {
        List<Transform> children = new List<Transform>();
        Transform t = transform;
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform c = t.GetChild(i);
            if (c.gameObject.activeSelf) children.Add(c);
        }
        // Names are compared ordinally here. NGUI's SortByName uses string.Compare, which is
        // culture-aware, so names that differ in case can come out in another order.
        if (sorted) children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

        for (int i = 0; i < children.Count; ++i)
        {
            int line = maxPerLine > 0 ? i / maxPerLine : 0;
            int place = maxPerLine > 0 ? i % maxPerLine : i;
            int col = arrangement == Arrangement.Horizontal ? place : line;
            int row = arrangement == Arrangement.Horizontal ? line : place;
            Transform c = children[i];
            c.localPosition = new Vector3(col * cellWidth, -row * cellHeight, c.localPosition.z);
        }
    }
}
