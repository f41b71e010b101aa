/*
 * Carries two ints and a boolean for event handlers.
 */
using System;

namespace Lanviria
{
    public class EventArgsIntIntBool : EventArgs
    {
        //
        // Fields
        //
        public int i1;
        public int i2;
        public bool b;

        //
        // Constructors
        //
        public EventArgsIntIntBool(int i1_, int i2_, bool b_)
        {
            i1 = i1_;
            i2 = i2_;
            b = b_;
        }

        /// <summary>
        /// Overwrites all three fields and returns this, so one instance can be refilled and passed
        /// to the next handler call.
        /// </summary>
        public EventArgsIntIntBool Set(int i1_, int i2_, bool b_)
        {
            i1 = i1_;
            i2 = i2_;
            b = b_;

            return this;
        }
    }
}
