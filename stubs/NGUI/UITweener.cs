// Stand-in for NGUI's UITweener, TweenPosition, TweenScale and TweenAlpha: values eased over time on Update.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    /// <summary>
    /// BounceIn and BounceOut, which NGUI's Method also has, are missing, and every tween plays
    /// once: there is no loop, ping-pong or start delay.
    /// </summary>
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

    public Method method = Method.Linear;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor;

    // Tweens run on real (unscaled) time, so they keep going while the game is paused.
    protected void Update()
    {
        mFactor = duration > 0f ? Mathf.Clamp01(mFactor + Time.unscaledDeltaTime / duration) : 1f;
        Sample(mFactor);
        if (mFactor >= 1f)
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }

    void Sample(float factor)
    {
        float f = factor;
        // EaseInOut here is (1 - cos πt) / 2, while NGUI uses t - sin(2πt) / 2π. Both run from 0
        // to 1, but the values in between differ: at t = 0.25 they are about 0.146 and 0.091.
        if (method == Method.EaseIn) f = 1f - Mathf.Cos(factor * Mathf.PI * 0.5f);
        else if (method == Method.EaseOut) f = Mathf.Sin(factor * Mathf.PI * 0.5f);
        else if (method == Method.EaseInOut) f = (1f - Mathf.Cos(factor * Mathf.PI)) * 0.5f;
        OnUpdate(f);
    }

    protected abstract void OnUpdate(float f);

    // Restarts the tween of type T on go (adding it if needed); a zero duration jumps to the end at once.
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tw = go.GetComponent<T>();
        if (tw == null) tw = go.AddComponent<T>();
        tw.mFactor = 0f;
        tw.duration = duration;
        tw.enabled = true;
        return tw;
    }

    protected void FinishAtOnce()
    {
        if (duration > 0f) return;
        Sample(1f);
        enabled = false;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float f)
    {
        transform.localPosition = from * (1f - f) + to * f;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tw = Begin<TweenPosition>(go, duration);
        tw.from = go.transform.localPosition;
        tw.to = pos;
        tw.FinishAtOnce();
        return tw;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float f)
    {
        transform.localScale = from * (1f - f) + to * f;
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tw = Begin<TweenScale>(go, duration);
        tw.from = go.transform.localScale;
        tw.to = scale;
        tw.FinishAtOnce();
        return tw;
    }
}

// Fades the widget on its object, or else the panel.
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    float shownAlpha
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) return w.alpha;
            UIPanel p = GetComponent<UIPanel>();
            return p != null ? p.alpha : 1f;
        }
        set
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) { w.alpha = value; return; }
            UIPanel p = GetComponent<UIPanel>();
            if (p != null) p.alpha = value;
        }
    }

    protected override void OnUpdate(float f)
    {
        shownAlpha = from * (1f - f) + to * f;
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tw = Begin<TweenAlpha>(go, duration);
        tw.from = tw.shownAlpha;
        tw.to = alpha;
        tw.FinishAtOnce();
        return tw;
    }
}
