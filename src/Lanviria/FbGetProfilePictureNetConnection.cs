/*
 * Wraps one Facebook Graph request for a user's profile picture. Create returns null unless
 * Facebook is logged in; otherwise it stores the backend id and the Facebook id. Send requests the
 * picture at 100 by 100 for the stored Facebook id and hands the response to a callback. When the
 * response carries no error, the callback raises the static AcquiredProfilePictureEvent with the
 * backend id and the returned texture. Errors are only logged.
 */
using UnityEngine;
using System;
using Facebook;

namespace Lanviria
{
    public class FbGetProfilePictureNetConnection
    {
        //------------------------------------------------------------------------
        #region DATA
        //------------------------------------------------------------------------
        private static readonly string TAG = typeof(FbGetProfilePictureNetConnection).Name;
        /// <summary>
        /// Set in Send and used only to log the elapsed seconds in the callback.
        /// </summary>
        private DateTime m_ConnectionStartDateTime;

        /// <summary>
        /// Returned in the event so subscribers can tell which user the picture belongs to.
        /// </summary>
        private string m_BaasId;
        private string m_FbId;
        #endregion //DATA

        //------------------------------------------------------------------------
        #region MEMBERS
        //------------------------------------------------------------------------
        /// <summary>
        /// Fired off when someone is aquires FB's Profile Picture
        /// </summary>
        public static event FbGetProfilePictureNetConnectionEventHandler<EventArgsStringTexture2D> AcquiredProfilePictureEvent;

        /// <summary>
        /// Generic handler shape for this class's static event.
        /// </summary>
        public delegate void FbGetProfilePictureNetConnectionEventHandler<T>(T args_);

        /// <summary>
        /// Skips invocation when the event has no subscribers.
        /// </summary>
        protected void SafeSendEvent<T>(FbGetProfilePictureNetConnectionEventHandler<T> event_, T args_)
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
        ~FbGetProfilePictureNetConnection()
        {
            // Logs when the garbage collector finalizes an instance.
            Helpers.Log("FbGetProfilePictureNetConnection Destructed");
        }
        #endregion //MONOBEHAVIOUR

        //------------------------------------------------------------------------
        #region PUBLIC
        //------------------------------------------------------------------------
        public static FbGetProfilePictureNetConnection Create(string baasId_, string fbId_)
        {
            // Null tells the caller that no request can be made because Facebook is not logged in.
            FbGetProfilePictureNetConnection result = null;

            if (FB.IsLoggedIn)
            {
                result = new FbGetProfilePictureNetConnection();
                result.m_BaasId = baasId_;
                result.m_FbId = fbId_;
            }

            return result;
        }

        /// <summary>
        /// Starts ProfilePictureAcquiredDelegate routine.  Calls an event when one is finsihed
        /// </summary>
        public void Send()
        {
            Helpers.Log(TAG + ": Attempting to Get Facebook Profile Pic for baasId: '" + m_BaasId + "' and fbId: '" + m_FbId + "'...");
            m_ConnectionStartDateTime = DateTime.UtcNow;

            // Width and height are both 100 in the query; the callback receives the image as a
            // texture.
            FB.API("/" + m_FbId + "/picture?height=100&width=100", Facebook.HttpMethod.GET, ProfilePictureAcquiredDelegate);
        }
        #endregion //PUBLIC

        //------------------------------------------------------------------------
        #region PROTECTED
        //------------------------------------------------------------------------

        #endregion //PROTECTED

        //------------------------------------------------------------------------
        #region PRIVATE
        //------------------------------------------------------------------------
        private void ProfilePictureAcquiredDelegate(FBResult result_)
        {
            string errorMsg = null;
            bool isGood = false;

            // Any non-null Error is treated as failure, and then no event is raised.
            if (result_.Error == null)
            {
                isGood = true;
            }
            else
            {
                errorMsg = "Facebook Error Response:\n" + result_.Error;
            }

            Helpers.Log(TAG + ": ProfilePictureAcquiredDelegate took " + (DateTime.UtcNow - m_ConnectionStartDateTime).TotalSeconds + "s to be called.  BaasId: '" + m_BaasId + "', FbId: '" + m_FbId + "' Got Profile Picture: " + isGood + ".  Msg: " + errorMsg);
            if (isGood)
            {
                // Only the backend id and the texture are passed on; the Facebook id appears only
                // in the log.
                SafeSendEvent(AcquiredProfilePictureEvent, new EventArgsStringTexture2D(m_BaasId, result_.Texture));
            }
        }
        #endregion //PRIVATE
    }
}
