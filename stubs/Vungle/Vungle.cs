// Stand-in for the Vungle ad plug-in: no ads are shown; displayAdvert raises onAdStartedEvent at
// once and onAdViewedEvent/onAdEndedEvent on the next frame. Availability is VungleStandIn.adAvailable.
using System;
using UnityEngine;

public static class Vungle
{
    public static event Action onAdStartedEvent;
    public static event Action onAdEndedEvent;
    public static event Action<double, double> onAdViewedEvent;

    public static void init(string androidAppId, string iosAppId)
    {
        VungleStandIn.initialized = true;
        Debug.Log("Vungle: init " + iosAppId);
    }

    public static void setSoundEnabled(bool isEnabled)
    {
        VungleStandIn.soundEnabled = isEnabled;
    }

    public static bool isAdvertAvailable()
    {
        return VungleStandIn.adAvailable;
    }

    public static void displayAdvert(bool showCloseButtonOnIOS)
    {
        if (!VungleStandIn.adAvailable)
        {
            return;
        }
        VungleStandIn.advertsShown++;
        Debug.Log("Vungle: displaying advert " + VungleStandIn.advertsShown);
        if (onAdStartedEvent != null)
        {
            onAdStartedEvent();
        }
        Loom.QueueOnMainThread(() =>
        {
            if (onAdViewedEvent != null)
            {
                onAdViewedEvent(VungleStandIn.adLength, VungleStandIn.adLength);
            }
            if (onAdEndedEvent != null)
            {
                onAdEndedEvent();
            }
        });
    }
}

// Host-facing settings and records of the ad stand-in. adAvailable defaults to true so the
// post-game ad is shown when due; a test sets it false for the "no advert available" path.
public static class VungleStandIn
{
    public static bool adAvailable = true;
    public static double adLength = 15.0;

    public static bool initialized;
    public static bool soundEnabled = true;
    public static int advertsShown;
}
