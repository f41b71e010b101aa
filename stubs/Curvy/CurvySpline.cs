// Stand-in for Curvy's CurvySpline and SplinePathMeshBuilder: a path through the spline's child control points (straight between them) and the mesh builder's range.
using UnityEngine;

public class CurvySpline : MonoBehaviour
{
    public bool AutoRefresh = true;

    public void RefreshImmediately()
    {
    }

    // World position at tf (0: first control point, 1: last), evenly by distance along the path.
    public Vector3 Interpolate(float tf)
    {
        Transform t = transform;
        int n = t.childCount;
        if (n == 0) return t.position;
        float total = 0f;
        for (int i = 1; i < n; ++i) total += Vector3.Distance(t.GetChild(i - 1).position, t.GetChild(i).position);
        float left = Mathf.Clamp01(tf) * total;
        for (int i = 1; i < n; ++i)
        {
            Vector3 a = t.GetChild(i - 1).position, b = t.GetChild(i).position;
            float d = Vector3.Distance(a, b);
            if (left <= d && d > 0f) return Vector3.Lerp(a, b, left / d);
            left -= d;
        }
        return t.GetChild(n - 1).position;
    }
}

public class SplinePathMeshBuilder : MonoBehaviour
{
    public float FromTF;
    public float ToTF = 1f;
    public bool AutoRefresh = true;

    // The builder keeps the mesh it builds in the MeshFilter beside it.
    private void Awake()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter != null && filter.sharedMesh == null) filter.sharedMesh = new Mesh();
    }

    public void Refresh()
    {
    }
}
