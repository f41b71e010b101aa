/*
 * Wraps one float for event handlers; Set refills an existing instance and returns it, so the same
 * object can be reused instead of allocating a new one.
 */
using System;

namespace Lanviria
{
    public class EventArgsFloat : EventArgs
    {
        //
        // Fields
        //
        public float f;

        //
        // Constructors
        //
        public EventArgsFloat()
        {
            // Without an argument the value starts at positive infinity rather than zero.
            f = float.PositiveInfinity;
        }

        public EventArgsFloat(float f_)
        {
            f = f_;
        }

        /// <summary>
        /// Returns this same instance, so a caller can fill and pass it in one expression, such as
        /// raising an event with args.Set(0.5f).
        /// </summary>
        public EventArgsFloat Set(float f_)
        {
            f = f_;

            return this;
        }
    }
}
