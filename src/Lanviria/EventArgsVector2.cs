/*
 * Wraps a single Unity Vector2 or Vector3 for event handlers; since the vectors are structs, the
 * field holds a copy of the value passed in.
 */
using System;
using UnityEngine;

namespace Lanviria
{
    public class EventArgsVector2 : EventArgs
    {
        //
        // Fields
        //
        public Vector2 v;

        public EventArgsVector2(Vector2 v_)
        {
            v = v_;
        }
    }

    public class EventArgsVector3 : EventArgs
    {
        //
        // Fields
        //
        public Vector3 v;

        public EventArgsVector3(Vector3 v_)
        {
            v = v_;
        }
    }
}
