// Stand-in for NGUI's UIButton, UIToggle, UIInput, UISlider and UIAnchor: controls that hold their state.
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public bool isEnabled = true;
}

public class UIToggle : MonoBehaviour
{
    public bool value;
}

public class UIInput : MonoBehaviour
{
    // The input that has the keyboard focus (UICamera.inputHasFocus reads it).
    internal static UIInput selection;

    public string value = "";
    public GameObject selectOnTab;

    public bool isSelected
    {
        get { return selection == this; }
        set
        {
            if (value) selection = this;
            else if (selection == this) selection = null;
        }
    }

    protected void OnDisable()
    {
        if (selection == this) selection = null;
    }
}

public class UISlider : MonoBehaviour
{
    float mValue;

    public float alpha = 1f;

    public float value
    {
        get { return mValue; }
        set { mValue = Mathf.Clamp01(value); }
    }
}

// Keeps its object pinned to a side of the screen in NGUI; nothing to lay out here.
public class UIAnchor : MonoBehaviour
{
}
