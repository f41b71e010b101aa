/*
 * Wraps one Facebook Graph request for a user's first name. Create returns null unless Facebook is
 * logged in; otherwise it stores the backend id, backend name and Facebook id. Send issues a GET
 * with the stored Facebook id and hands the response to a callback. On a response without error,
 * the callback parses the JSON text and raises the static AcquiredProfileNameEvent with the three
 * ids and the first name. Errors are only logged and raise no event.
 */
using UnityEngine;
using System;
using System.Collections;
using Facebook;
using System.Collections.Generic;

using MiniJSON;

using Hashtable = System.Collections.Hashtable;

namespace Lanviria
{
    public class FbGetProfileNameNetConnection
    {
        //------------------------------------------------------------------------
        #region DATA
        //------------------------------------------------------------------------
        private static readonly string TAG = typeof(FbGetProfileNameNetConnection).Name;
        /// <summary>
        /// Set in Send and used only to log how long the callback took.
        /// </summary>
        private DateTime m_ConnectionStartDateTime;

        /// <summary>
        /// Passed back unchanged in the event so subscribers can match the result to their request.
        /// </summary>
        private string m_BaasId;
        private string m_BaasName;
        private string m_FbId;
        #endregion //DATA

        //------------------------------------------------------------------------
        #region MEMBERS
        //------------------------------------------------------------------------
        /// <summary>
        /// Fired off when someone is aquires FB's User Name
        /// </summary>
        public static event FbGetProfileNameNetConnectionEventHandler<EventArgsStrings> AcquiredProfileNameEvent;

        /// <summary>
        /// Generic handler shape for this class's static event.
        /// </summary>
        public delegate void FbGetProfileNameNetConnectionEventHandler<T>(T args_);

        /// <summary>
        /// Skips invocation when the event has no subscribers.
        /// </summary>
        protected void SafeSendEvent<T>(FbGetProfileNameNetConnectionEventHandler<T> event_, T args_)
        {
            if (event_ != null)
            {
                event_(args_);
            }
        }
        #endregion //MEMBERS

        //------------------------------------------------------------------------
        #region PROPERTIES
        //------------------------------------------------------------------------

        #endregion //PROPERTIES

        //------------------------------------------------------------------------
        #region MONOBEHAVIOUR
        //------------------------------------------------------------------------
        ~FbGetProfileNameNetConnection()
        {
            // Logs when the garbage collector finalizes an instance.
            Helpers.Log("FbGetProfileNameNetConnection Destructed");
        }
        #endregion //MONOBEHAVIOUR

        //------------------------------------------------------------------------
        #region PUBLIC
        //------------------------------------------------------------------------
        public static FbGetProfileNameNetConnection Create(string baasId_, string baasName_, string fbId_)
        {
            // Null tells the caller that no request can be made because Facebook is not logged in.
            FbGetProfileNameNetConnection result = null;

            if (FB.IsLoggedIn)
            {
                result = new FbGetProfileNameNetConnection();
                result.m_BaasId = baasId_;
                result.m_BaasName = baasName_;
                result.m_FbId = fbId_;
            }

            return result;
        }

        /// <summary>
        /// Requests the profile name.  Calls an event when it is finished
        /// </summary>
        public void Send()
        {
            // The request asks only for the first_name field of the given Facebook id; the
            // callback runs when Facebook responds.
            Helpers.Log(TAG + ": Attempting to Get Facebook Profile Name for BaasId: '" + m_BaasId + "', BaasName: '" + m_BaasName + "' and fbId: '" + m_FbId + "'...");
            m_ConnectionStartDateTime = DateTime.UtcNow;

            FB.API("/" + m_FbId + "?fields=first_name", Facebook.HttpMethod.GET, ProfileNameAcquiredDelegate);
        }
        #endregion //PUBLIC

        //------------------------------------------------------------------------
        #region PROTECTED
        //------------------------------------------------------------------------

        #endregion //PROTECTED

        //------------------------------------------------------------------------
        #region PRIVATE
        //------------------------------------------------------------------------
        private void ProfileNameAcquiredDelegate(FBResult result_)
        {
            // Any non-null Error is treated as failure; no event is raised then, so subscribers
            // get no failure signal.
            string errorMsg = null;
            bool isGood = false;

            if (result_.Error == null)
            {
                isGood = true;
            }
            else
            {
                errorMsg = "Facebook Error Response:\n" + result_.Error;
            }

            Helpers.Log(TAG + ": ProfileNameAcquiredDelegate took " + (DateTime.UtcNow - m_ConnectionStartDateTime).TotalSeconds + "s to be called.  Got Profile Name: " + isGood + ".  Msg: " + errorMsg);
            if (isGood)
            {
                // The response text is parsed with MiniJSON; a null result also skips the event.
                IDictionary dict = (IDictionary)Json.Deserialize(result_.Text);
                Helpers.Log("string is " + result_.Text);

                if (dict != null)
                {
                    Helpers.Log("dict[name] is " + dict["first_name"].ToString());
                    string fbName = dict["first_name"].ToString();
                    // Subscribers read the array by position: backend id, backend name, Facebook
                    // id, first name.
                    string[] resultStrings = new string[] { m_BaasId, m_BaasName, m_FbId, fbName };
                    SafeSendEvent(AcquiredProfileNameEvent, new EventArgsStrings(resultStrings));
                }
            }
        }
        #endregion //PRIVATE
    }
}
