// Stand-in for NGUI's UIScrollView: a panel whose content is scrolled back to its top-left by maths.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Horizontal;
    public bool restrictWithinPanel = true;

    public UIPanel panel
    {
        get { return GetComponent<UIPanel>(); }
    }

    // Lines the content's left and top edges up with the clip region's (along the axes it moves on).
    public void ResetPosition()
    {
        UIPanel p = panel;
        if (p == null) return;
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform);
        if (b.size.x == 0f && b.size.y == 0f) return;
        Vector4 clip = p.finalClipRegion;
        Vector3 delta = Vector3.zero;
        if (movement != Movement.Vertical) delta.x = (clip.x - clip.z * 0.5f) - b.min.x;
        if (movement != Movement.Horizontal) delta.y = (clip.y + clip.w * 0.5f) - b.max.y;
        p.MoveRelative(delta);
    }
}
