// Stand-in for UnityEngine.Object: name, fake null for destroyed objects, Destroy, Instantiate, finds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool m_IsDestroyed;

        public virtual string name
        {
            // Still readable after the object is destroyed; Unity throws MissingReferenceException
            // when a destroyed object's name is read.
            get { return m_Name; }
            set { m_Name = value; }
        }

        // A destroyed object compares equal to null, as in Unity.
        internal bool IsAlive()
        {
            return !m_IsDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_IsDestroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_IsDestroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_IsDestroyed;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // Destroyed at the end of the frame: OnDisable then OnDestroy.
        public static void Destroy(Object obj)
        {
            EngineHost.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineHost.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gob = target as GameObject;
            if (gob == null && target is Component)
            {
                gob = ((Component)target).gameObject;
            }
            if (gob != null)
            {
                // A child object marks its root here; Unity applies DontDestroyOnLoad only to root
                // objects and warns for any other.
                gob.transform.root.gameObject.m_DontDestroyOnLoad = true;
            }
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Component c in EngineHost.SceneComponents(type))
            {
                return c;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Component c in EngineHost.SceneComponents(typeof(T)))
            {
                found.Add((T)(Object)c);
            }
            return found.ToArray();
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, true, position, rotation);
        }

        internal Object ShallowClone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_IsDestroyed = false;
            return copy;
        }
    }
}
