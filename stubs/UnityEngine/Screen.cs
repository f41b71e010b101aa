// Stand-in for UnityEngine.Screen: the screen size (host-set, default 640 x 1136) and the sleep
// timeout setting, with UnityEngine.SleepTimeout's value for it.
// Host: Screen.SetResolution(width, height, fullscreen).
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_Width = 640;
        private static int s_Height = 1136;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        // Unity's SleepTimeout.SystemSetting (-2) until the game changes it.
        public static int sleepTimeout = -2;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }
}
