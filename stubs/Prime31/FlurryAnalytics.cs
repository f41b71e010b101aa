// Stand-in for Prime31's FlurryAnalytics plug-in: records each session call and event in
// FlurryStandIn.events and prints it.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAnalytics
{
    public static void startSession(string apiKey)
    {
        FlurryStandIn.Record("startSession " + apiKey);
    }

    public static void setSessionReportsOnCloseEnabled(bool enabled)
    {
        FlurryStandIn.Record("setSessionReportsOnCloseEnabled " + enabled);
    }

    public static void setSessionReportsOnPauseEnabled(bool enabled)
    {
        FlurryStandIn.Record("setSessionReportsOnPauseEnabled " + enabled);
    }

    public static void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed)
    {
        var parts = new List<string>();
        if (parameters != null)
        {
            foreach (KeyValuePair<string, string> p in parameters)
            {
                parts.Add(p.Key + "=" + p.Value);
            }
        }
        FlurryStandIn.Record(eventName + " {" + string.Join(", ", parts) + "}" + (isTimed ? " timed" : ""));
    }
}

// Host-facing record of the Flurry stand-in: one line per call, in order (tests read and clear it).
public static class FlurryStandIn
{
    public static readonly List<string> events = new List<string>();

    internal static void Record(string line)
    {
        lock (events)
        {
            events.Add(line);
        }
        Debug.Log("Flurry: " + line);
    }
}
