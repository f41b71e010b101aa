// Stand-in for Unity's 2D colliders (Collider2D, CircleCollider2D, BoxCollider2D) and
// PhysicsMaterial2D: they hold their shape; Physics2D tests their shapes in world space.
using System;

namespace UnityEngine
{
    public class PhysicsMaterial2D : Object
    {
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;

        // Does the shape, placed in the world by its transform, touch this circle?
        internal abstract bool OverlapsCircle(Vector2 point, float radius);

        // The first crossing of the segment a..b with the shape as a fraction along the segment
        // (0..1; 0 when a is inside); false when the segment misses.
        internal abstract bool Intersects(Vector2 a, Vector2 b, out float fraction);

        internal Vector2 WorldPoint(Vector2 local)
        {
            return transform.TransformPoint(new Vector3(local.x, local.y, 0f));
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public Vector2 center;

        private float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }

        internal override bool OverlapsCircle(Vector2 point, float r)
        {
            float sum = WorldRadius() + r;
            return (point - WorldPoint(center)).sqrMagnitude <= sum * sum;
        }

        internal override bool Intersects(Vector2 a, Vector2 b, out float fraction)
        {
            fraction = 0f;
            Vector2 c = WorldPoint(center);
            float r = WorldRadius();
            Vector2 d = b - a;
            Vector2 f = a - c;
            if (f.sqrMagnitude <= r * r)
                return true;
            float qa = Vector2.Dot(d, d);
            if (qa <= 0f)
                return false;
            float qb = 2f * Vector2.Dot(f, d);
            float qc = Vector2.Dot(f, f) - r * r;
            float disc = qb * qb - 4f * qa * qc;
            if (disc < 0f)
                return false;
            float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
            if (t < 0f || t > 1f)
                return false;
            fraction = t;
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 center;

        // World centre, unit axes and half sizes of the box (rotation and scale of the transform).
        private void WorldBox(out Vector2 c, out Vector2 ax, out Vector2 ay, out float hx, out float hy)
        {
            c = WorldPoint(center);
            Vector3 s = transform.lossyScale;
            Quaternion q = transform.rotation;
            ax = q * Vector3.right;
            ay = q * Vector3.up;
            ax.Normalize();
            ay.Normalize();
            hx = Math.Abs(size.x * s.x) * 0.5f;
            hy = Math.Abs(size.y * s.y) * 0.5f;
        }

        internal override bool OverlapsCircle(Vector2 point, float r)
        {
            Vector2 c, ax, ay;
            float hx, hy;
            WorldBox(out c, out ax, out ay, out hx, out hy);
            Vector2 p = point - c;
            float px = Vector2.Dot(p, ax), py = Vector2.Dot(p, ay);
            float dx = px - Mathf.Clamp(px, -hx, hx);
            float dy = py - Mathf.Clamp(py, -hy, hy);
            return dx * dx + dy * dy <= r * r;
        }

        internal override bool Intersects(Vector2 a, Vector2 b, out float fraction)
        {
            fraction = 0f;
            Vector2 c, ax, ay;
            float hx, hy;
            WorldBox(out c, out ax, out ay, out hx, out hy);
            // Slab test in the box's own axes.
            Vector2 la = new Vector2(Vector2.Dot(a - c, ax), Vector2.Dot(a - c, ay));
            Vector2 lb = new Vector2(Vector2.Dot(b - c, ax), Vector2.Dot(b - c, ay));
            Vector2 d = lb - la;
            float tMin = 0f, tMax = 1f;
            if (!Slab(la.x, d.x, hx, ref tMin, ref tMax) || !Slab(la.y, d.y, hy, ref tMin, ref tMax))
                return false;
            fraction = tMin;
            return true;
        }

        // Narrows tMin..tMax to where start + dir * t lies within -half..half.
        private static bool Slab(float start, float dir, float half, ref float tMin, ref float tMax)
        {
            if (Math.Abs(dir) < 1e-9f)
                return start >= -half && start <= half;
            float t1 = (-half - start) / dir;
            float t2 = (half - start) / dir;
            tMin = Math.Max(tMin, Math.Min(t1, t2));
            tMax = Math.Min(tMax, Math.Max(t1, t2));
            return tMin <= tMax;
        }
    }
}
