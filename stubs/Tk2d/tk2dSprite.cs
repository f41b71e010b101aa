// Stand-in for 2D Toolkit's tk2dSprite and tk2dSlicedSprite: sprite renderers that hold their colour, sprite and size.
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
    public Color color = Color.white;

    string mSpriteName;

    public void SetSprite(string spriteName)
    {
        mSpriteName = spriteName;
    }

    // A new object carrying a renderer and a sprite for that region of the texture (nothing is drawn).
    public static GameObject CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, Rect region, Vector2 anchor)
    {
        GameObject go = new GameObject("tk2dSprite");
        go.AddComponent<MeshRenderer>();
        go.AddComponent<tk2dSprite>();
        return go;
    }
}

public class tk2dSlicedSprite : MonoBehaviour
{
    // Pixels per world unit of the sprite collection.
    const float PixelsPerUnit = 100f;

    // Size in pixels.
    public Vector2 dimensions = new Vector2(50f, 50f);

    public Vector2 dimensionsInWorldUnits
    {
        get { return dimensions / PixelsPerUnit; }
    }
}
