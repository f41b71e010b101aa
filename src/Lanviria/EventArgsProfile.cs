/*
 * Holds a Profile for event handlers. The empty constructor leaves it null, and Set fills it later
 * and returns the same instance for reuse.
 */
using System;

namespace Lanviria
{
    public class EventArgsProfile : EventArgs
    {
        //
        // Fields
        //
        public Profile profile;

        //
        // Constructors
        //
        public EventArgsProfile()
        {
            profile = null;
        }

        public EventArgsProfile(Profile profile_)
        {
            profile = profile_;
        }

        public EventArgsProfile Set(Profile profile_)
        {
            profile = profile_;

            return this;
        }
    }
}
