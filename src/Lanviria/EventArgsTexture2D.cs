/*
 * Pairs one or two strings with a Unity Texture2D for event handlers. The texture is stored by
 * reference as passed, with no copy or null check.
 */
using System;
using UnityEngine;

namespace Lanviria
{
    public class EventArgsStringTexture2D : EventArgs
    {
        //
        // Fields
        //
        public string s;
        public Texture2D t;

        public EventArgsStringTexture2D(string s_, Texture2D t_)
        {
            s = s_;
            t = t_;
        }
    }

    public class EventArgsStringStringTexture2D : EventArgs
    {
        //
        // Fields
        //
        public string s1;
        public string s2;
        public Texture2D t;

        public EventArgsStringStringTexture2D(string s1_, string s2_, Texture2D t_)
        {
            s1 = s1_;
            s2 = s2_;
            t = t_;
        }
    }
}
