// Stand-in for UnityEngine.Physics2D and RaycastHit2D: queries over the enabled 2D colliders on
// active objects, by their world shapes (circle and box); layer masks by bit (1 << layer).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal Vector2 m_Point;

        public Vector2 point { get { return m_Point; } }
    }

    public static class Physics2D
    {
        // Every layer but Ignore Raycast (2), as Unity's default query mask.
        private const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Fixed at (0, -9.81) with no setter; Unity's Physics2D.gravity starts at that value but
        /// can be set.
        /// </summary>
        public static Vector2 gravity { get { return new Vector2(0f, -9.81f); } }

        // FindObjectsOfType gives the components on active objects only.
        private static List<Collider2D> Colliders(int layerMask)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0)
                    found.Add(c);
            }
            return found;
        }

        private static List<Collider2D> CircleHits(Vector2 point, float radius, int layerMask)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                if (c.OverlapsCircle(point, radius))
                    hits.Add(c);
            }
            return hits;
        }

        private static int Fill(List<Collider2D> hits, Collider2D[] results)
        {
            int n = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; ++i)
                results[i] = hits[i];
            return n;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return CircleHits(point, radius, DefaultRaycastLayers).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            return Fill(CircleHits(point, radius, layerMask), results);
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results)
        {
            return Fill(CircleHits(point, 0f, DefaultRaycastLayers), results);
        }

        // Hits along start..end, nearest first.
        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask)
        {
            List<KeyValuePair<float, RaycastHit2D>> hits = new List<KeyValuePair<float, RaycastHit2D>>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                float fraction;
                if (c.Intersects(start, end, out fraction))
                {
                    RaycastHit2D hit = new RaycastHit2D();
                    hit.m_Point = start + (end - start) * fraction;
                    hits.Add(new KeyValuePair<float, RaycastHit2D>(fraction, hit));
                }
            }
            hits.Sort((x, y) => x.Key.CompareTo(y.Key));
            int n = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; ++i)
                results[i] = hits[i].Value;
            return n;
        }
    }
}
