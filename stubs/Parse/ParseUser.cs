// Stand-in for the Parse SDK's ParseUser and ParseFacebookUtils: sign-up, Facebook log-in, link
// and unlink against ParseServerStandIn. The current user's session token is kept in PlayerPrefs,
// as Parse's Unity SDK kept it, so the user comes back after a restart and goes with DeleteAll.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        private const string SessionTokenKey = "Parse.CurrentUser.SessionToken";
        private static readonly object s_Lock = new object();
        private static ParseUser s_Current;

        public ParseUser() : base("_User")
        {
        }

        // The user of the session token in PlayerPrefs, or null.
        public static ParseUser CurrentUser
        {
            get
            {
                lock (s_Lock)
                {
                    string token = PlayerPrefs.GetString(SessionTokenKey);
                    if (string.IsNullOrEmpty(token))
                    {
                        s_Current = null;
                    }
                    else if (s_Current == null || s_Current.SessionToken != token)
                    {
                        Dictionary<string, object> row = ParseServerStandIn.UserBySession(token);
                        s_Current = null;
                        if (row != null)
                        {
                            s_Current = new ParseUser();
                            s_Current.Fill(row);
                        }
                    }
                    return s_Current;
                }
            }
        }

        public string Username
        {
            get { return Field("username"); }
            set { this["username"] = value; }
        }

        public string Password
        {
            set { this["password"] = value; }
        }

        public string SessionToken
        {
            get { return Field("session_token"); }
        }

        public Task SignUpAsync()
        {
            string username = Username;
            string password = Field("password");
            return Task.Run(() =>
            {
                Fill(ParseServerStandIn.SignUp(username, password));
                BecomeCurrent();
            });
        }

        public static void LogOut()
        {
            lock (s_Lock)
            {
                s_Current = null;
                PlayerPrefs.SetString(SessionTokenKey, "");
                PlayerPrefs.Save();
            }
        }

        internal static string CurrentSessionToken()
        {
            ParseUser user = CurrentUser;
            return user == null ? null : user.SessionToken;
        }

        internal void BecomeCurrent()
        {
            lock (s_Lock)
            {
                s_Current = this;
                PlayerPrefs.SetString(SessionTokenKey, SessionToken);
                PlayerPrefs.Save();
            }
        }

        internal string Field(string key)
        {
            string value;
            return TryGetValue<string>(key, out value) ? value : null;
        }
    }

    public static class ParseFacebookUtils
    {
        // Logs in the user linked to the Facebook id, or signs up a new one linked to it.
        public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
        {
            return Task.Run(() =>
            {
                var user = new ParseUser();
                user.Fill(ParseServerStandIn.FacebookLogIn(userId));
                user.BecomeCurrent();
                return user;
            });
        }

        // Faults with AccountAlreadyLinked when another user has that Facebook id.
        public static Task LinkAsync(ParseUser user, string userId, string accessToken, DateTime expiration)
        {
            string sessionToken = user.SessionToken;
            return Task.Run(() => user.Fill(ParseServerStandIn.Link(sessionToken, userId)));
        }

        public static Task UnlinkAsync(ParseUser user)
        {
            string sessionToken = user.SessionToken;
            return Task.Run(() => user.Fill(ParseServerStandIn.Unlink(sessionToken)));
        }

        public static bool IsLinked(ParseUser user)
        {
            return !string.IsNullOrEmpty(user.Field("fb_id"));
        }
    }
}
