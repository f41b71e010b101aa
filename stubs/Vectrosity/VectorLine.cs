// Stand-in for Vectrosity's VectorLine, LineType and Joins: a line's settings (state only), kept on an object of its own.
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous }

    public enum Joins { Weld }

    public class VectorLine
    {
        public Joins joins;
        public bool continuousTexture;
        public float lineWidth;
        public int drawStart;
        public int drawEnd;
        public bool active = true;
        public GameObject vectorObject;
        public Mesh mesh = new Mesh();

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType)
        {
            lineWidth = width;
            vectorObject = new GameObject(name);
        }

        // Curving the line is the renderer's work: nothing is computed here.
        public void MakeSpline(Vector3[] splinePoints, int segments)
        {
        }

        // Builds the mesh in world space; nothing is drawn here.
        public void Draw3D()
        {
        }
    }
}
