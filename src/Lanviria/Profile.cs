/*
 * Gathers the values passed to Create into one object. Its public fields back the properties one
 * for one, so a value written through either is seen through both.
 */
using System;
using UnityEngine;

namespace Lanviria
{
    /// <summary>
    /// Holds a player's backend identity, Facebook id, display name and picture. The base id has no
    /// setter after Create.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Every field starts null, so a Profile made with new instead of Create holds no values
        /// until they are set.
        /// </summary>
        public String m_BaasId = null;
        public String m_BaasName = null;
        public String m_FbId = null;
        public String m_FriendlyName = null;
        public Texture2D m_Picture = null;

        /// <summary>
        /// Stores each argument exactly as given, with no checks, so any of them, including the
        /// picture, may be null.
        /// </summary>
        public static Profile Create(String baasId_, String baasName_, String fbId_, String friendlyName_, Texture2D picture_)
        {
            var profile = new Profile();
            profile.m_BaasId = baasId_;
            profile.m_BaasName = baasName_;
            profile.m_FbId = fbId_;
            profile.m_FriendlyName = friendlyName_;
            profile.m_Picture = picture_;
            return profile;
        }

        public String baasId
        {
            get { return m_BaasId; }
        }

        public String baasName
        {
            get { return m_BaasName; }
            set { m_BaasName = value; }
        }

        public String fbId
        {
            get { return m_FbId; }
            set { m_FbId = value; }
        }

        public String friendlyName
        {
            get { return m_FriendlyName; }
            set { m_FriendlyName = value; }
        }

        public Texture2D picture
        {
            get { return m_Picture; }
            set { m_Picture = value; }
        }

        /// <summary>
        /// Reports only whether a picture is set, not its contents.
        /// </summary>
        public override String ToString()
        {
            // A null string field prints as nothing between its quotes, because string
            // concatenation treats null as empty.
            return "baasId: '" + m_BaasId + "', baasName: '" + m_BaasName + "', fbId: '" + m_FbId + "', friendlyName: '" + m_FriendlyName + "', picture: '" + (m_Picture != null) + "'";
        }
    }
}
