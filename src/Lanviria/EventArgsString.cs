/*
 * Event payloads built from strings: one string, two strings, two strings with a boolean, and a
 * string array. The first three classes offer an empty constructor plus a Set method that
 * overwrites every field and returns the same object, so one instance can be refilled for each
 * event. None of the constructors or setters checks for null.
 */
using System;

namespace Lanviria
{
    public class EventArgsString : EventArgs
    {
        //
        // Fields
        //
        public string s;

        //
        // Constructors
        //
        public EventArgsString()
        {
            s = null;
        }

        public EventArgsString(string s_)
        {
            s = s_;
        }

        public EventArgsString Set(string s_)
        {
            s = s_;

            return this;
        }
    }

    public class EventArgsStringString : EventArgs
    {
        //
        // Fields
        //
        public string s1;
        public string s2;

        //
        // Constructors
        //
        public EventArgsStringString()
        {
            s1 = null;
            s2 = null;
        }

        public EventArgsStringString(string s1_, string s2_)
        {
            s1 = s1_;
            s2 = s2_;
        }

        public EventArgsStringString Set(string s1_, string s2_)
        {
            s1 = s1_;
            s2 = s2_;

            return this;
        }
    }

    public class EventArgsStringStringBool : EventArgs
    {
        //
        // Fields
        //
        public string s1;
        public string s2;
        public bool b;

        //
        // Constructors
        //
        public EventArgsStringStringBool()
        {
            // Only the strings are cleared here; b keeps the default false of a bool field.
            s1 = null;
            s2 = null;
        }

        public EventArgsStringStringBool(string s1_, string s2_, bool b_)
        {
            s1 = s1_;
            s2 = s2_;
            b = b_;
        }

        public EventArgsStringStringBool Set(string s1_, string s2_, bool b_)
        {
            s1 = s1_;
            s2 = s2_;
            b = b_;

            return this;
        }
    }

    public class EventArgsStrings : EventArgs
    {
        //
        // Fields
        //
        public string[] s;

        /// <summary>
        /// The array is stored by reference, so later changes the caller makes to its elements show
        /// through s.
        /// </summary>
        public EventArgsStrings(string[] s_)
        {
            s = s_;
        }
    }
}
