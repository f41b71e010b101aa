// Stand-in for NGUI's NGUITools: activation helpers and an inclusive random range.
using UnityEngine;

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static void SetActiveSelf(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    public static void SetActiveChildren(GameObject go, bool state)
    {
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) t.GetChild(i).gameObject.SetActive(state);
    }

    // Both ends included.
    public static int RandomRange(int min, int max)
    {
        if (min >= max) return min;
        return Random.Range(min, max + 1);
    }
}
