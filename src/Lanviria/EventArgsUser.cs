/*
 * Event payloads centred on a User: a User alone, a User with a success flag and message, a User
 * with a bool and a string, and a User with a string-keyed dictionary, plus a string-and-bool
 * pair. The string-and-bool class keeps its text in a StringBuilder that Set clears and refills,
 * and the string is rebuilt each time s is read. Several classes offer a Set that returns the same
 * instance so it can be reused.
 */
using System;
using System.Text;

namespace Lanviria
{
    public class EventArgsUser : EventArgs
    {
        //
        // Fields
        //
        public User user;

        public EventArgsUser(User user_)
        {
            user = user_;
        }

        public EventArgsUser Set(User user_)
        {
            user = user_;

            return this;
        }
    }

    public class EventArgsStringBool : EventArgs
    {
        //
        // Fields
        //
        private StringBuilder m_StringBuilder = new StringBuilder(10);
        public bool b;

        //
        // Constructors
        //
        public EventArgsStringBool()
        {
        }

        /// <summary>
        /// Each read builds a new string from the builder, so a string taken from an earlier read
        /// keeps the old text after a later Set.
        /// </summary>
        public string s
        {
            get { return m_StringBuilder.ToString(); }
        }

        public EventArgsStringBool Set(string s_, bool b_)
        {

            // Setting Length to 0 empties the builder while keeping its buffer. Appending a null
            // s_ adds nothing, so s then reads as an empty string.
            m_StringBuilder.Length = 0;
            m_StringBuilder.Append(s_);

            b = b_;

            return this;
        }
    }

    public class EventArgsUserSuccessMessage : EventArgs
    {
        //
        // Fields
        //
        public User user;

        public bool success;

        public string message;

        public EventArgsUserSuccessMessage(User user_, bool success_, string message_)
        {
            user = user_;

            success = success_;

            message = message_;
        }
    }

    public class EventArgsUserBoolString : EventArgs
    {
        //
        // Fields
        //
        public User user;
        public bool b;
        public string s;

        //
        // Constructors
        //
        public EventArgsUserBoolString()
        {
        }

        public EventArgsUserBoolString(User user_, bool b_, string s_)
        {
            user = user_;
            b = b_;
            s = s_;
        }

        public EventArgsUserBoolString Set(User user_, bool b_, string s_)
        {
            user = user_;
            b = b_;
            s = s_;

            return this;
        }
    }

    public class EventArgsUserDict : EventArgs
    {
        //
        // Fields
        //
        public User user;
        /// <summary>
        /// The dictionary is stored by reference, not copied.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, object> dict;

        //
        // Constructors
        //
        public EventArgsUserDict(User user_, System.Collections.Generic.Dictionary<string, object> dict_)
        {
            user = user_;
            dict = dict_;
        }
    }


}
