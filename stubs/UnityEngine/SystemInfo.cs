// Stand-in for UnityEngine.SystemInfo: this stand-in draws nothing, so it has no render textures.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static bool supportsRenderTextures { get { return false; } }
    }
}
