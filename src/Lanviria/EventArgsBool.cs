/*
 * Carries a single boolean payload for event handlers that take an EventArgs subclass.
 */
using System;

namespace Lanviria
{
    public class EventArgsBool : EventArgs
    {
        //
        // Fields
        //
        public bool b;

        //
        // Constructors
        //
        public EventArgsBool(bool b_)
        {
            b = b_;
        }
    }
}
