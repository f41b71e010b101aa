// Stand-in for NGUI's UICenterOnChild: knows the scroll view it sits under and the object it centred on.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;

    protected UIScrollView mScrollView;
    protected GameObject mCenteredObject;

    protected void OnEnable()
    {
        for (Transform t = transform; t != null && mScrollView == null; t = t.parent)
            mScrollView = t.GetComponent<UIScrollView>();
    }
}
