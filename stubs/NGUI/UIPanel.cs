// Stand-in for NGUI's UIPanel: holds its alpha and clip region (base region moved by the clip offset).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
    public Vector2 clipOffset;
    // x, y: centre; z, w: size.
    public Vector4 baseClipRegion;

    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }

    public Vector4 finalClipRegion
    {
        get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); }
    }

    // Moves the panel (and its content) while the clip region stays where it was.
    internal void MoveRelative(Vector3 delta)
    {
        transform.localPosition = transform.localPosition + delta;
        clipOffset = new Vector2(clipOffset.x - delta.x, clipOffset.y - delta.y);
    }
}
