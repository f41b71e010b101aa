/*
 * Holds one int for event handlers; Set overwrites it in place and returns the same instance so it
 * can be reused.
 */
using System;

namespace Lanviria
{
    public class EventArgsInt : EventArgs
    {
        //
        // Fields
        //
        public int i;

        //
        // Constructors
        //
        public EventArgsInt()
        {
            // Defaults to int.MinValue, not zero, when built without a value.
            i = int.MinValue;
        }

        public EventArgsInt(int i_)
        {
            i = i_;
        }

        public EventArgsInt Set(int i_)
        {
            i = i_;

            return this;
        }
    }
}
