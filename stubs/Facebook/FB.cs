// Stand-in for the Facebook SDK's FB, FBResult and Facebook.HttpMethod: a local sign-in on this
// machine. The identity and friends are FacebookStandIn's settings; answers come on the next
// frame, through Loom, as the SDK's callbacks do. The session is kept between starts, as the SDK
// keeps it, in <Application.persistentDataPath>/fb_session.json: Init restores it, Logout forgets it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Facebook
{
    /// <summary>
    /// Only GET is defined here, while the SDK's HttpMethod also has POST and DELETE.
    /// </summary>
    public enum HttpMethod
    {
        GET,
    }
}

public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);
public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
    private readonly string m_Text;
    private readonly string m_Error;
    private readonly Texture2D m_Texture;

    internal FBResult(string text, string error, Texture2D texture)
    {
        m_Text = text;
        m_Error = error;
        m_Texture = texture;
    }

    public string Text { get { return m_Text; } }
    public string Error { get { return m_Error; } }
    public Texture2D Texture { get { return m_Texture; } }
}

public static class FB
{
    private static bool s_IsLoggedIn;
    private static string s_UserId = "";
    private static string s_AccessToken = "";
    private static DateTime s_AccessTokenExpiresAt = DateTime.MinValue;

    public static bool IsLoggedIn { get { return s_IsLoggedIn; } }
    public static string UserId { get { return s_UserId; } }
    public static string AccessToken { get { return s_AccessToken; } }
    public static DateTime AccessTokenExpiresAt { get { return s_AccessTokenExpiresAt; } }

    private static string SessionPath
    {
        get { return Path.Combine(Application.persistentDataPath, "fb_session.json"); }
    }

    /// <summary>
    /// onHideUnity and authResponse are never used. The SDK calls onHideUnity whenever its own
    /// dialogs hide or show the game.
    /// </summary>
    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse)
    {
        var session = (File.Exists(SessionPath) ? MiniJSON.Json.Deserialize(File.ReadAllText(SessionPath)) : null) as Dictionary<string, object>;
        s_IsLoggedIn = session != null;
        s_UserId = session != null ? (string)session["user_id"] : "";
        s_AccessToken = session != null ? (string)session["access_token"] : "";
        s_AccessTokenExpiresAt = session != null ? new DateTime((long)session["expires_at"], DateTimeKind.Utc) : DateTime.MinValue;
        Loom.QueueOnMainThread(() => onInitComplete());
    }

    // Logs FacebookStandIn's identity in, unless FacebookStandIn.cancelLogin is set.
    public static void Login(string scope, FacebookDelegate callback)
    {
        // The scope argument is ignored: no permissions are asked for or recorded, unlike the
        // SDK's login, which requests those listed in scope.
        if (FacebookStandIn.cancelLogin)
        {
            Debug.Log("FB: login cancelled");
        }
        else
        {
            s_IsLoggedIn = true;
            s_UserId = FacebookStandIn.userId;
            s_AccessToken = "stand-in-token-" + FacebookStandIn.userId;
            s_AccessTokenExpiresAt = DateTime.UtcNow.AddDays(60);
            var session = new Dictionary<string, object> { { "user_id", s_UserId }, { "access_token", s_AccessToken }, { "expires_at", s_AccessTokenExpiresAt.Ticks } };
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(SessionPath, MiniJSON.Json.Serialize(session));
            Debug.Log("FB: logged in " + s_UserId);
        }
        Answer(callback, new FBResult(null, null, null));
    }

    public static void Logout()
    {
        s_IsLoggedIn = false;
        s_UserId = "";
        s_AccessToken = "";
        s_AccessTokenExpiresAt = DateTime.MinValue;
        if (File.Exists(SessionPath))
        {
            File.Delete(SessionPath);
        }
        Debug.Log("FB: logged out");
    }

    // Answers "/<id>?fields=first_name" with {"id","first_name"} and "/<id>/picture?height=H&width=W"
    // with a blank W x H texture, for the logged-in user and FacebookStandIn's friends.
    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
    {
        // The method argument is never read, so every query is answered as a GET would be.
        FBResult result;
        Match m = Regex.Match(query ?? "", @"^/([^/?]+)(/picture)?(?:\?(.*))?$");
        string name;
        if (!s_IsLoggedIn)
        {
            result = new FBResult(null, "An active access token must be used to query information about the current user.", null);
        }
        else if (!m.Success || !TryGetFirstName(m.Groups[1].Value, out name))
        {
            result = new FBResult(null, "Unsupported get request: " + query, null);
        }
        else if (m.Groups[2].Success)
        {
            int width = QueryInt(m.Groups[3].Value, "width", 50);
            int height = QueryInt(m.Groups[3].Value, "height", 50);
            result = new FBResult("", null, new Texture2D(width, height));
        }
        else
        {
            var dict = new Dictionary<string, object>();
            dict["id"] = m.Groups[1].Value;
            dict["first_name"] = name;
            result = new FBResult(MiniJSON.Json.Serialize(dict), null, null);
        }
        Answer(callback, result);
    }

    // The player picks every friend not excluded; the answer is {"request": id, "to": [ids]}, or
    // {"cancelled": true} when nobody is picked.
    public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
    {
        // The message goes only to the log, and filters, data and title are never used, where the
        // SDK passes them to the request dialog.
        if (!s_IsLoggedIn)
        {
            Answer(callback, new FBResult(null, "The user is not logged in.", null));
            return;
        }
        var chosen = new List<object>();
        IEnumerable<string> candidates = to ?? new List<string>(FacebookStandIn.friends.Keys).ToArray();
        foreach (string id in candidates)
        {
            if (excludeIds == null || Array.IndexOf(excludeIds, id) < 0)
            {
                chosen.Add(id);
            }
        }
        if (maxRecipients.HasValue && chosen.Count > maxRecipients.Value)
        {
            chosen.RemoveRange(maxRecipients.Value, chosen.Count - maxRecipients.Value);
        }
        var answer = new Dictionary<string, object>();
        if (chosen.Count == 0)
        {
            answer["cancelled"] = true;
        }
        else
        {
            answer["request"] = "stand-in-request-" + (++FacebookStandIn.s_Requests);
            answer["to"] = chosen;
        }
        Debug.Log("FB: AppRequest '" + message + "' to " + chosen.Count + " friends");
        Answer(callback, new FBResult(MiniJSON.Json.Serialize(answer), null, null));
    }

    private static bool TryGetFirstName(string id, out string name)
    {
        if (id == "me" || id == s_UserId)
        {
            name = FacebookStandIn.firstName;
            return true;
        }
        return FacebookStandIn.friends.TryGetValue(id, out name);
    }

    private static int QueryInt(string query, string key, int fallback)
    {
        Match m = Regex.Match(query ?? "", "(?:^|&)" + key + "=([0-9]+)");
        return m.Success ? int.Parse(m.Groups[1].Value) : fallback;
    }

    private static void Answer(FacebookDelegate callback, FBResult result)
    {
        if (callback != null)
        {
            Loom.QueueOnMainThread(() => callback(result));
        }
    }
}

// Host-facing settings of the Facebook sign-in stand-in.
public static class FacebookStandIn
{
    // The identity FB.Login logs in.
    public static string userId = "100001";
    public static string firstName = "Alex";

    // The player's Facebook friends: id -> first name.
    public static Dictionary<string, string> friends = new Dictionary<string, string>
    {
        { "100002", "Blake" },
        { "100003", "Casey" },
        { "100004", "Drew" },
    };

    // When set, FB.Login answers as if the player cancelled.
    public static bool cancelLogin = false;

    internal static int s_Requests;
}
