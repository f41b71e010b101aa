// Stand-in for Vectrosity's VectorLine, LineType and Joins: a line's points and settings, kept on an object of its own.
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous, Discrete }

    public enum Joins { Fill, Weld, None }

    public class VectorLine
    {
        readonly Vector3[] mPoints;
        readonly LineType mLineType;
        readonly Material mMaterial;

        public Joins joins = Joins.None;
        public bool continuousTexture;
        public float lineWidth;
        public int drawStart;
        public int drawEnd;
        public bool active = true;
        public GameObject vectorObject;
        public Mesh mesh = new Mesh();

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
        {
            mPoints = points;
            mMaterial = material;
            lineWidth = width;
            mLineType = lineType;
            drawEnd = points.Length - 1;
            vectorObject = new GameObject(name);
        }

        // Fills the line's points with a Catmull-Rom curve through the given points, in segments steps.
        public void MakeSpline(Vector3[] splinePoints, int segments)
        {
            int last = splinePoints.Length - 1;
            for (int i = 0; i <= segments && i < mPoints.Length; ++i)
            {
                float t = last * (float)i / segments;
                int k = Mathf.Min((int)t, last - 1);
                float u = t - k;
                Vector3 p0 = splinePoints[Mathf.Max(k - 1, 0)], p1 = splinePoints[k];
                Vector3 p2 = splinePoints[k + 1], p3 = splinePoints[Mathf.Min(k + 2, last)];
                mPoints[i] = 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
            }
        }

        // Builds the mesh in world space; nothing is drawn here.
        public void Draw3D()
        {
        }
    }
}
