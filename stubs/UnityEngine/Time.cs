// Stand-in for UnityEngine.Time: frame times advanced by EngineHost.RunFrame (realtime is the unscaled sum, so runs repeat).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_FixedTime;
        internal static double s_RealTime;
        internal static float s_DeltaTime;
        private static float s_UnscaledDeltaTime;
        internal static bool s_InFixedStep;
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;

        public static float time
        {
            get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
        }

        // Inside FixedUpdate this is the fixed step, as in Unity.
        public static float deltaTime
        {
            get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        /// <summary>
        /// Read-only in this stub, so it stays 0.02, unlike Unity, where fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_RealTime; }
        }

        internal static void Advance(float unscaledDelta)
        {
            s_UnscaledDeltaTime = unscaledDelta;
            s_DeltaTime = unscaledDelta * s_TimeScale;
            s_Time += s_DeltaTime;
            s_RealTime += unscaledDelta;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_FixedTime = 0;
            s_RealTime = 0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
        }
    }
}
