// Stand-in for the Parse SDK's ParseCloud and ParseException: cloud function calls answered by
// ParseServerStandIn, completing off the main thread as Parse's tasks do.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseCloud
    {
        // The answer is cast to T (a Dictionary<string, object> or List<object>); a fault carries a
        // ParseException.
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            object sent = ParseServerStandIn.Copy(parameters);
            string sessionToken = ParseUser.CurrentSessionToken();
            return Task.Run(() =>
            {
                ParseServerStandIn.Connect();
                object answer;
                try
                {
                    answer = ParseServerStandIn.CallFunction(name, sent, sessionToken);
                }
                catch (Exception e) when (!(e is ParseException))
                {
                    // A cloud function that throws answers as Parse's server did.
                    throw new ParseException(ParseException.ErrorCode.ScriptFailed, e.Message);
                }
                if (!(answer is T))
                {
                    throw new ParseException(ParseException.ErrorCode.OtherCause, "Cloud function " + name + " answered " + answer);
                }
                return (T)answer;
            });
        }
    }

    public class ParseException : Exception
    {
        public enum ErrorCode
        {
            OtherCause = -1,
            ObjectNotFound = 101,
            ScriptFailed = 141,
            UsernameTaken = 202,
            AccountAlreadyLinked = 208,
            InvalidSessionToken = 209,
        }

        private readonly ErrorCode m_Code;

        public ParseException(ErrorCode code, string message) : base(message)
        {
            m_Code = code;
        }

        public ErrorCode Code { get { return m_Code; } }
    }
}
