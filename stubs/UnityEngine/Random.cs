// Stand-in for UnityEngine.Random: Range over System.Random (int max exclusive, float max inclusive).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        public static int Range(int min, int max)
        {
            if (max <= min)
                return min;
            return s_Random.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            if (max <= min)
                return min;
            // NextDouble is below 1; scaling by (1 + ulp) lets max itself come up, as in Unity.
            double t = System.Math.Min(1.0, s_Random.NextDouble() * (1.0 + 1e-7));
            return (float)(min + (max - min) * t);
        }
    }
}
