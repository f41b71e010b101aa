// Stand-in for NGUI's UICamera: the UI camera, the object under the touch (set by the host) and input focus.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    static readonly List<UICamera> mList = new List<UICamera>();

    // The object the current touch or mouse is over; the host sets it when it feeds a touch.
    public static GameObject hoveredObject;

    public static bool inputHasFocus
    {
        get { return UIInput.selection != null; }
    }

    public static Camera mainCamera
    {
        get { return mList.Count > 0 ? mList[0].GetComponent<Camera>() : null; }
    }

    protected void OnEnable()
    {
        mList.Add(this);
    }

    protected void OnDisable()
    {
        mList.Remove(this);
    }
}
