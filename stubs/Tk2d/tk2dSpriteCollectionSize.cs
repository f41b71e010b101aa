// Stand-in for 2D Toolkit's tk2dSpriteCollectionSize: how a sprite collection's pixels map to an orthographic camera.
public class tk2dSpriteCollectionSize
{
    public float orthoSize;
    public float width;
    public float height;

    // A collection drawn pixel for pixel by a camera of that ortho size on a target of that resolution.
    public static tk2dSpriteCollectionSize ForResolution(float orthoSize, float width, float height)
    {
        tk2dSpriteCollectionSize s = new tk2dSpriteCollectionSize();
        s.orthoSize = orthoSize;
        s.width = width;
        s.height = height;
        return s;
    }
}
