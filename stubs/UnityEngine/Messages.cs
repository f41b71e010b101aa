// Stand-in for Unity's script messages: finds a MonoBehaviour's methods by name (public or not) and calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        // The most derived method of that name taking paramCount arguments, or null.
        internal static MethodInfo Find(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            MethodInfo found;
            if (s_Cache.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_Cache[key] = found;
            return found;
        }

        // Calls a parameterless message; exceptions are logged, as Unity does, and the frame goes on.
        internal static object Call(Component target, string name)
        {
            MethodInfo m = Find(target.GetType(), name, 0);
            if (m == null)
            {
                return null;
            }
            return Invoke(m, target, null);
        }

        // SendMessage: a one-argument method taking the value, else a parameterless one.
        internal static bool Send(Component target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, 1);
            if (m != null)
            {
                Type p = m.GetParameters()[0].ParameterType;
                if (value == null ? !p.IsValueType : p.IsInstanceOfType(value))
                {
                    Invoke(m, target, new object[] { value });
                    return true;
                }
            }
            m = Find(target.GetType(), name, 0);
            if (m != null)
            {
                Invoke(m, target, null);
                return true;
            }
            return false;
        }

        private static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }
}
