// Stand-in for UnityEngine.Resources: prefab templates from Resources/<path>.json beside the program, or a template carrying the script named like the path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Object> s_Templates = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        // A template (not awake, not in the scene), or null for a missing asset. The same path gives the same template.
        public static Object Load(string path)
        {
            Object template;
            if (s_Templates.TryGetValue(path, out template))
            {
                return template;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('/', Path.DirectorySeparatorChar) + ".json");
            string lastPart = path.Substring(path.LastIndexOf('/') + 1);
            if (File.Exists(file))
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
                    GameObject gob = Build(doc.RootElement, null, lastPart, fields);
                    s_Templates[path] = gob;
                    foreach (KeyValuePair<Component, JsonElement> pair in fields)
                    {
                        SetFields(pair.Key, pair.Value, gob);
                    }
                    FillTree(gob.m_Transform);
                    return gob;
                }
            }
            // Unity returns null when nothing exists at the path; this stub instead makes a
            // template whenever a non-abstract MonoBehaviour is named like the path's last part.
            Type type = FindType(lastPart);
            if (type != null && typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract)
            {
                GameObject gob = new GameObject(lastPart, false);
                s_Templates[path] = gob;
                gob.AddComponentSilently(type);
                FillTree(gob.m_Transform);
                return gob;
            }
            s_Templates[path] = null;
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Completes at once and frees nothing, not even the cached templates; Unity unloads
            // unreferenced assets and the operation finishes later.
            AsyncOperation op = new AsyncOperation();
            op.m_IsDone = true;
            return op;
        }

        internal static void ClearCache()
        {
            s_Templates.Clear();
        }

        private static GameObject Build(JsonElement e, Transform parent, string defaultName, List<KeyValuePair<Component, JsonElement>> fields)
        {
            JsonElement v;
            string name = e.TryGetProperty("name", out v) ? v.GetString() : defaultName;
            GameObject gob = new GameObject(name, false);
            if (e.TryGetProperty("active", out v))
            {
                gob.m_ActiveSelf = v.GetBoolean();
            }
            if (e.TryGetProperty("tag", out v))
            {
                gob.tag = v.GetString();
            }
            if (e.TryGetProperty("layer", out v))
            {
                gob.layer = v.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(v.GetString()) : v.GetInt32();
            }
            if (parent != null)
            {
                gob.m_Transform.m_Parent = parent;
                parent.m_Children.Add(gob.m_Transform);
            }
            if (e.TryGetProperty("components", out v))
            {
                foreach (JsonElement ce in v.EnumerateArray())
                {
                    string typeName = ce.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogWarning("Resources: no component type " + typeName + " for " + name);
                        continue;
                    }
                    Component c = type == typeof(Transform) ? gob.m_Transform : gob.AddComponentSilently(type);
                    JsonElement fe;
                    if (ce.TryGetProperty("fields", out fe))
                    {
                        fields.Add(new KeyValuePair<Component, JsonElement>(c, fe.Clone()));
                    }
                }
            }
            if (e.TryGetProperty("children", out v))
            {
                foreach (JsonElement child in v.EnumerateArray())
                {
                    Build(child, gob.m_Transform, "GameObject", fields);
                }
            }
            return gob;
        }

        private static void SetFields(object target, JsonElement fields, GameObject root)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo f = FindField(target.GetType(), p.Name);
                if (f == null)
                {
                    Debug.LogWarning("Resources: " + target.GetType().Name + " has no field " + p.Name);
                    continue;
                }
                f.SetValue(target, FromJson(p.Value, f.FieldType, root));
            }
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, AllFields);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        private static object FromJson(JsonElement e, Type type, GameObject root)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return e.GetBoolean();
                case JsonValueKind.String:
                    if (type.IsEnum)
                    {
                        return Enum.Parse(type, e.GetString(), true);
                    }
                    return type == typeof(string) || type == typeof(object) ? e.GetString() : Convert.ChangeType(e.GetString(), type);
                case JsonValueKind.Number:
                    if (type.IsEnum)
                    {
                        return Enum.ToObject(type, e.GetInt64());
                    }
                    return Convert.ChangeType(e.GetDouble(), type == typeof(object) ? typeof(double) : type);
                case JsonValueKind.Array:
                    return ArrayFromJson(e, type, root);
                default:
                    JsonElement v;
                    if (e.TryGetProperty("prefab", out v))
                    {
                        return Reference(Load(v.GetString()) as GameObject, type);
                    }
                    if (e.TryGetProperty("child", out v))
                    {
                        return Reference(FindChild(root.m_Transform, v.GetString()), type);
                    }
                    object plain = Activator.CreateInstance(type, true);
                    SetFields(plain, e, root);
                    return plain;
            }
        }

        private static object ArrayFromJson(JsonElement e, Type type, GameObject root)
        {
            int count = e.GetArrayLength();
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), count);
                int i = 0;
                foreach (JsonElement item in e.EnumerateArray())
                {
                    array.SetValue(FromJson(item, type.GetElementType(), root), i++);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in e.EnumerateArray())
                {
                    list.Add(FromJson(item, type.GetGenericArguments()[0], root));
                }
                return list;
            }
            // Vectors, quaternions and colours: the numbers fill the float fields in order (x, y, z, w / r, g, b, a).
            object value = Activator.CreateInstance(type);
            FieldInfo[] floats = Array.FindAll(type.GetFields(BindingFlags.Instance | BindingFlags.Public),
                f => f.FieldType == typeof(float));
            int n = 0;
            foreach (JsonElement item in e.EnumerateArray())
            {
                if (n < floats.Length)
                {
                    floats[n++].SetValue(value, (float)item.GetDouble());
                }
            }
            return value;
        }

        private static object Reference(GameObject gob, Type type)
        {
            if (gob == null)
            {
                return null;
            }
            if (type.IsInstanceOfType(gob))
            {
                return gob;
            }
            return gob.GetComponent(type);
        }

        private static GameObject FindChild(Transform t, string name)
        {
            foreach (Transform child in t.m_Children)
            {
                if (child.m_GameObject.name == name)
                {
                    return child.m_GameObject;
                }
                GameObject found = FindChild(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // A script class or engine component by short or full name, from every loaded assembly.
        private static Type FindType(string name)
        {
            Type found;
            if (s_Types.TryGetValue(name, out found))
            {
                return found;
            }
            found = SearchLoaded(name);
            if (found == null)
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (AssemblyName r in a.GetReferencedAssemblies())
                    {
                        try
                        {
                            Assembly.Load(r);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // A host that names no game type still has the game's assembly beside it.
                foreach (string dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try
                    {
                        Assembly.Load(AssemblyName.GetAssemblyName(dll));
                    }
                    catch (Exception)
                    {
                    }
                }
                found = SearchLoaded(name);
            }
            s_Types[name] = found;
            return found;
        }

        private static Type SearchLoaded(string name)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        // ---- blank placeholders: serialized fields left null ----

        // The template's own objects only: placeholders added on the way are not filled again.
        private static void FillTree(Transform root)
        {
            List<Component> components = new List<Component>();
            CollectComponents(root, components);
            foreach (Component c in components)
            {
                FillComponent(c, true);
            }
        }

        private static void CollectComponents(Transform t, List<Component> components)
        {
            components.AddRange(t.m_GameObject.m_Components);
            foreach (Transform child in t.m_Children)
            {
                CollectComponents(child, components);
            }
        }

        private static void FillComponent(Component c, bool placeholders)
        {
            if (c is Transform)
            {
                return;
            }
            for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                FillFields(c, t, c.m_GameObject, placeholders, 0);
            }
        }

        // Null arrays and lists become empty, null strings "", null plain serializable objects new ones, and null
        // GameObject/Component fields get a blank child GameObject carrying the component.
        private static void FillFields(object target, Type t, GameObject owner, bool placeholders, int depth)
        {
            foreach (FieldInfo f in t.GetFields(AllFields))
            {
                if (!IsSerialized(f))
                {
                    continue;
                }
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    value = MakeDefault(f.Name, ft, owner, placeholders, depth);
                    if (value != null)
                    {
                        f.SetValue(target, value);
                    }
                }
                else if (depth < 7 && IsPlainSerializable(ft))
                {
                    FillPlain(value, owner, placeholders, depth + 1);
                }
                else if (depth < 7 && value is IList && !(value is Object))
                {
                    foreach (object item in (IList)value)
                    {
                        if (item != null && !item.GetType().IsValueType && IsPlainSerializable(item.GetType()))
                        {
                            FillPlain(item, owner, placeholders, depth + 1);
                        }
                    }
                }
            }
        }

        private static void FillPlain(object value, GameObject owner, bool placeholders, int depth)
        {
            if (value.GetType().IsValueType)
            {
                return;
            }
            for (Type t = value.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                FillFields(value, t, owner, placeholders, depth);
            }
        }

        private static object MakeDefault(string fieldName, Type ft, GameObject owner, bool placeholders, int depth)
        {
            if (ft.IsArray)
            {
                return Array.CreateInstance(ft.GetElementType(), 0);
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(ft);
            }
            if (ft == typeof(string))
            {
                return "";
            }
            // Unity leaves an unassigned GameObject or Component field null; here, on the
            // template's own objects, such a field of an addable type gets a new blank child
            // GameObject named after the field.
            if (placeholders && (ft == typeof(GameObject) || IsAddable(ft)))
            {
                GameObject blank = new GameObject(fieldName, false);
                blank.m_Transform.m_Parent = owner.m_Transform;
                owner.m_Transform.m_Children.Add(blank.m_Transform);
                if (ft == typeof(GameObject))
                {
                    return blank;
                }
                if (ft == typeof(Transform))
                {
                    return blank.m_Transform;
                }
                Component c = blank.AddComponentSilently(ft);
                FillComponent(c, false);
                return c;
            }
            // Nesting of plain serializable objects stops at depth 7 here; Unity's serialization
            // depth limit is 10.
            if (depth < 7 && IsPlainSerializable(ft) && !ft.IsValueType && ft.GetConstructor(Type.EmptyTypes) != null)
            {
                object plain = Activator.CreateInstance(ft);
                FillPlain(plain, owner, placeholders, depth + 1);
                return plain;
            }
            return null;
        }

        private static bool IsAddable(Type ft)
        {
            return typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && !ft.ContainsGenericParameters
                && ft != typeof(Component) && ft != typeof(Behaviour) && ft != typeof(MonoBehaviour)
                && (ft == typeof(Transform) || ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null);
        }

        private static bool IsPlainSerializable(Type t)
        {
            return t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum
                && !t.IsArray && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        // Unity's rule: public, or marked [SerializeField]; never static, readonly, [NonSerialized] or a delegate.
        private static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }
    }
}
