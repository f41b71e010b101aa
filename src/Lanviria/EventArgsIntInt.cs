/*
 * Carries two ints for event handlers, both set by the constructor.
 */
using System;

namespace Lanviria
{
    public class EventArgsIntInt : EventArgs
    {
        //
        // Fields
        //
        public int i1;
        public int i2;

        //
        // Constructors
        //
        public EventArgsIntInt()
        {
            // Without arguments both fields start at int.MinValue rather than zero.
            i1 = int.MinValue;
            i2 = int.MinValue;
        }

        public EventArgsIntInt(int i1_, int i2_)
        {
            i1 = i1_;
            i2 = i2_;
        }
    }
}
