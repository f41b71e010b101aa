// Stand-in for NGUI's UIWidget, UILabel, UISprite and UITexture: widgets that hold their colour, size, depth and content.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color = Color.white;
    public int depth;
    public int width = 100;
    public int height = 100;
    public Pivot pivot = Pivot.Center;

    public float alpha
    {
        get { return color.a; }
        set { Color c = color; c.a = value; color = c; }
    }

    // The four corners in the widget's own space (bottom-left, top-left, top-right, bottom-right).
    internal Vector3[] localCorners
    {
        get
        {
            int p = (int)pivot;
            float x0 = -(p % 3) * 0.5f * width;
            float y0 = -(2 - p / 3) * 0.5f * height;
            float x1 = x0 + width;
            float y1 = y0 + height;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}
