// Stand-in for UnityEngine.Component and Behaviour: a part of a GameObject; enabled fires OnEnable/OnDisable.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.m_Transform; }
        }

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
        }

        // Unity's old shortcut properties: GetComponent of that type.
        public Rigidbody2D rigidbody2D
        {
            get { return m_GameObject.GetComponent<Rigidbody2D>(); }
        }

        public Collider2D collider2D
        {
            get { return m_GameObject.GetComponent<Collider2D>(); }
        }

        public Camera camera
        {
            get { return m_GameObject.GetComponent<Camera>(); }
        }

        public AudioSource audio
        {
            get { return m_GameObject.GetComponent<AudioSource>(); }
        }

        public Animation animation
        {
            get { return m_GameObject.GetComponent<Animation>(); }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                EngineHost.EnabledChanged(this);
            }
        }
    }
}
