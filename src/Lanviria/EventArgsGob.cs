/*
 * Event payloads built around a Unity GameObject: one holds only the GameObject, and the others
 * pair it with an int, two ints or a string. Each class stores its constructor arguments in public
 * fields. EventArgsGobInt also has a Set method that overwrites both fields and returns the same
 * object, so one instance can be refilled for each event.
 */
using System;
using UnityEngine;

namespace Lanviria
{
    public class EventArgsGob : EventArgs
    {
        //
        // Fields
        //
        public GameObject gob;

        public EventArgsGob(GameObject gob_)
        {
            gob = gob_;
        }
    }

    public class EventArgsGobInt : EventArgs
    {
        //
        // Fields
        //
        public GameObject gob;
        public int i;

        public EventArgsGobInt()
        {
            gob = null;
            // With no arguments the object starts null and the int starts at int.MinValue rather
            // than zero.
            i = int.MinValue;
        }

        public EventArgsGobInt(GameObject gob_, int i_)
        {
            gob = gob_;
            i = i_;
        }

        /// <summary>
        /// Overwrites both fields in place and returns this, so one instance can be filled again
        /// for each event.
        /// </summary>
        public EventArgsGobInt Set(GameObject gob_, int i_)
        {
            gob = gob_;
            i = i_;

            return this;
        }
    }

    public class EventArgsGobIntInt : EventArgs
    {
        //
        // Fields
        //
        public GameObject gob;
        public int i1;
        public int i2;

        public EventArgsGobIntInt(GameObject gob_, int i1_, int i2_)
        {
            gob = gob_;
            i1 = i1_;
            i2 = i2_;
        }
    }

    public class EventArgsGobString : EventArgs
    {
        //
        // Fields
        //
        public GameObject gob;
        public string s;

        public EventArgsGobString(GameObject gob_, string s_)
        {
            gob = gob_;
            s = s_;
        }
    }
}
