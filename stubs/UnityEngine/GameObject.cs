// Stand-in for UnityEngine.GameObject: components, active state, tag and layer, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_InScene;
        internal bool m_DontDestroyOnLoad;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        // inScene false makes a template (an asset): its components get no messages.
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_InScene = inScene;
            if (inScene)
            {
                EngineHost.AddRoot(this);
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        // Unity's old shortcut properties: GetComponent of that type.
        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        /// <summary>
        /// Internal in this stub, unlike Unity, where activeInHierarchy is public.
        /// </summary>
        internal bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
            {
                EngineHost.HierarchyActiveChanged(this, isActive);
            }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is taken here; Unity throws when the tag is not defined in the project's
            // tag list.
            set { m_Tag = value; }
        }

        public int layer
        {
            get { return m_Layer; }
            // Any int is stored here, even one outside 0 to 31; Unity logs an error for a layer
            // outside that range.
            set { m_Layer = value; }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Awake then OnEnable run at once when the object is active in the scene.
        internal Component AddComponent(Type componentType)
        {
            Component c = AddComponentSilently(componentType);
            if (m_InScene)
            {
                EngineHost.Register(c);
                if (activeInHierarchy)
                {
                    EngineHost.Activate(c);
                }
            }
            return c;
        }

        internal Component AddComponentSilently(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (m_Components[i] is T)
                {
                    return (T)(object)m_Components[i];
                }
            }
            return default(T);
        }

        internal Component GetComponent(Type type)
        {
            for (int i = 0; i < m_Components.Count; i++)
            {
                if (type.IsInstanceOfType(m_Components[i]))
                {
                    return m_Components[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Internal in this stub; Unity's GetComponentInChildren is public.
        /// </summary>
        internal T GetComponentInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectInChildren(m_Transform, found, false, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(m_Transform, found, includeInactive, false);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(Transform t, List<T> found, bool includeInactive, bool firstOnly)
        {
            GameObject gob = t.m_GameObject;
            if (!includeInactive && !gob.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in gob.m_Components)
            {
                if (c is T)
                {
                    found.Add((T)(object)c);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in t.m_Children)
            {
                CollectInChildren(child, found, includeInactive, firstOnly);
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
            }
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        // Calls the named method (public or not, 0 or 1 argument) on every MonoBehaviour here.
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                // Objects that are not active in the hierarchy get the message here too; Unity
                // sends no messages to inactive objects.
                if (c is MonoBehaviour && c.IsAlive() && Messages.Send(c, methodName, value))
                {
                    received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }
}
