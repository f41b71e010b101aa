// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture) and their settings: size and
// settings only, no pixels.
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public class Texture : Object
    {
        public int width;
        public int height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        public int antiAliasing = 1;
        public bool generateMips;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Always returns true and allocates nothing, unlike Unity, where Create makes the texture
        /// on the GPU and can fail.
        /// </summary>
        public bool Create() { return true; }
    }
}
