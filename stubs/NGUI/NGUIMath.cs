// Stand-in for NGUI's NGUIMath: widget bounds relative to a transform, and keeping a rectangle inside an area.
using UnityEngine;

public static class NGUIMath
{
    // Bounds of the enabled widgets under t (t's own included), in t's local space; empty if none.
    public static Bounds CalculateRelativeWidgetBounds(Transform t)
    {
        Vector3 min = Vector3.zero, max = Vector3.zero;
        bool any = false;
        foreach (UIWidget w in t.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            foreach (Vector3 corner in w.localCorners)
            {
                Vector3 p = t.InverseTransformPoint(w.transform.TransformPoint(corner));
                min = any ? Vector3.Min(min, p) : p;
                max = any ? Vector3.Max(max, p) : p;
                any = true;
            }
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }

    // The shift that brings the rectangle inside the area. A rectangle larger than the area on an
    // axis is lined up with the area's left (x) or top (y) edge instead.
    public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
    {
        Vector2 offset = Vector2.zero;
        if (maxRect.x - minRect.x > maxArea.x - minArea.x) offset.x = minArea.x - minRect.x;
        else if (minRect.x < minArea.x) offset.x = minArea.x - minRect.x;
        else if (maxRect.x > maxArea.x) offset.x = maxArea.x - maxRect.x;

        if (maxRect.y - minRect.y > maxArea.y - minArea.y) offset.y = maxArea.y - maxRect.y;
        else if (minRect.y < minArea.y) offset.y = minArea.y - minRect.y;
        else if (maxRect.y > maxArea.y) offset.y = maxArea.y - maxRect.y;
        return offset;
    }
}
