// Stand-in for Prime31's GameCenter plug-in (GameCenterBinding, GameCenterManager): a local
// sign-in that authenticates GameCenterStandIn's player at once and raises the manager's events.
using System;
using UnityEngine;

public static class GameCenterBinding
{
    private static bool s_IsAuthenticated;

    // Raises playerAuthenticatedEvent (or playerFailedToAuthenticateEvent) before it returns.
    public static void authenticateLocalPlayer()
    {
        if (GameCenterStandIn.signInFails)
        {
            s_IsAuthenticated = false;
            Debug.Log("GameCenter: authentication failed");
            GameCenterManager.RaiseFailed("The player could not be authenticated.");
        }
        else
        {
            s_IsAuthenticated = true;
            Debug.Log("GameCenter: authenticated " + GameCenterStandIn.playerIdentifier);
            GameCenterManager.RaiseAuthenticated();
        }
    }

    public static bool isPlayerAuthenticated()
    {
        return s_IsAuthenticated;
    }

    public static string playerIdentifier()
    {
        return s_IsAuthenticated ? GameCenterStandIn.playerIdentifier : null;
    }
}

public static class GameCenterManager
{
    public static event Action playerAuthenticatedEvent;
    public static event Action<string> playerFailedToAuthenticateEvent;
    public static event Action playerLoggedOutEvent;

    internal static void RaiseAuthenticated()
    {
        if (playerAuthenticatedEvent != null)
        {
            playerAuthenticatedEvent();
        }
    }

    internal static void RaiseFailed(string error)
    {
        if (playerFailedToAuthenticateEvent != null)
        {
            playerFailedToAuthenticateEvent(error);
        }
    }
}

// Host-facing settings of the GameCenter stand-in.
public static class GameCenterStandIn
{
    public static string playerIdentifier = "G:1000000001";
    public static bool signInFails = false;
}
