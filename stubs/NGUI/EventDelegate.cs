// Stand-in for NGUI's EventDelegate: a call of a named method on a behaviour (any access, no arguments).
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class EventDelegate
{
    readonly MonoBehaviour mTarget;
    readonly string mMethodName;

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    internal void Execute()
    {
        if (mTarget == null) return;
        for (System.Type type = mTarget.GetType(); type != null; type = type.BaseType)
        {
            MethodInfo m = type.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            if (m == null) continue;
            try { m.Invoke(mTarget, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            return;
        }
        Debug.LogWarning("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName);
    }

    // Runs each delegate of the list; the list may change while it runs.
    internal static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray()) if (d != null) d.Execute();
    }
}
