// Stand-in for Loom (the main-thread dispatcher): QueueOnMainThread from any thread; the queue
// runs on the main thread in each frame's Update phase, after the frame's Start calls
// (EngineHost.BeforeUpdate).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Loom
{
    private static readonly object s_Lock = new object();
    private static List<Action> s_Queue = new List<Action>();

    static Loom()
    {
        EngineHost.BeforeUpdate += Drain;
    }

    public static void QueueOnMainThread(Action action)
    {
        lock (s_Lock)
        {
            s_Queue.Add(action);
        }
    }

    // Runs what was queued so far; actions queued meanwhile wait for the next frame.
    private static void Drain()
    {
        List<Action> actions;
        lock (s_Lock)
        {
            if (s_Queue.Count == 0)
            {
                return;
            }
            actions = s_Queue;
            s_Queue = new List<Action>();
        }
        foreach (Action action in actions)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError("Loom: " + e);
            }
        }
    }
}
