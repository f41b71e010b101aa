// Stand-in for NGUI's SpringPanel: springs a panel's transform to a target over frames, moving its clip along.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target;
    public float strength = 10f;
    public OnFinished onFinished;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    protected void Update()
    {
        Vector3 before = transform.localPosition;
        // Exponential approach: the remaining distance shrinks by e^(-strength * dt) each frame.
        Vector3 after = before + (target - before) * (1f - Mathf.Exp(-strength * Time.unscaledDeltaTime));
        bool done = (after - target).sqrMagnitude < 0.0001f;
        if (done) after = target;

        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.MoveRelative(after - before);
        else transform.localPosition = after;

        if (done)
        {
            enabled = false;
            if (onFinished != null) onFinished();
        }
    }
}
