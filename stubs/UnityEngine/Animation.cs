// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip and WrapMode: they hold
// clips, states and play flags; nothing is sampled (clip lengths are 0 unless data sets them).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    [System.Serializable]
    public class AnimationState
    {
        private AnimationClip m_Clip;

        internal AnimationState(AnimationClip clip, string name)
        {
            m_Clip = clip;
            this.name = name;
        }

        internal string name;
        internal bool playing;

        public float time;
        public float speed = 1f;
        public WrapMode wrapMode;

        public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = length > 0f ? value * length : 0f; }
        }
    }

    public class Animation : Behaviour
    {
        private AnimationClip m_Clip;
        private List<AnimationState> m_States = new List<AnimationState>();

        public bool playAutomatically = true;

        // The default clip.
        public AnimationClip clip
        {
            get { return m_Clip; }
        }

        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in m_States)
                {
                    if (s.name == name)
                        return s;
                }
                return null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState old = this[newName];
            if (old != null)
                m_States.Remove(old);
            m_States.Add(new AnimationState(clip, newName));
        }

        public bool Play()
        {
            return m_Clip != null && Play(m_Clip.name);
        }

        // Plays the named state from its current time, stopping the others.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
                return false;
            foreach (AnimationState s in m_States)
                s.playing = s == state;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States)
            {
                s.playing = false;
                s.time = 0f;
            }
        }

        public void Sample()
        {
        }
    }
}
