// Stand-in for the Unity engine: Resources.Load of the JSON prefab data files, TextAsset, and the serializer (placeholders, Instantiate's field copy).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static partial class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject g = LoadPrefab(path, out bool fromFile);
                if (type == typeof(GameObject)) return g;
                Component c = g.GetComponent(type);
                // A prefab made without a file gets the missing component added; a prefab from a
                // file that lacks it gives null, as Unity does for a prefab root without that
                // component.
                if (c == null && !fromFile)
                {
                    Scene.templateDepth++;
                    try { c = Scene.AddSilently(g, type); Serializer.FillPlaceholders(c, 0); }
                    finally { Scene.templateDepth--; }
                }
                return c;
            }
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out Object o)) return o;
            string file = FindFile(path, null);
            if (type == typeof(TextAsset)) o = file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            else o = type.IsAbstract ? null : Serializer.NewAsset(type, Path.GetFileName(path));
            return cache[key] = o;
        }

        static string FindFile(string path, string extension)
        {
            string dir = Path.Combine(Engine.resourcesRoot, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(path) + (extension ?? ".*")).OrderBy(f => f).FirstOrDefault();
        }

        internal static GameObject LoadPrefab(string path, out bool fromFile)
        {
            string key = "prefab:" + path, file = FindFile(path, ".json");
            fromFile = file != null;
            if (cache.TryGetValue(key, out Object o)) return (GameObject)o;
            Scene.templateDepth++;
            try
            {
                // With no JSON file, a blank GameObject named after the path is made and cached,
                // where Unity's Resources.Load would return null.
                if (file == null) { GameObject blank = new GameObject(Path.GetFileName(path)); cache[key] = blank; return blank; }
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
                var todo = new List<(Component, JsonElement)>();
                GameObject g = Create(Path.GetFileName(path), doc.RootElement, null, todo);
                cache[key] = g;
                foreach (var (c, fields) in todo) Serializer.Apply(c, fields, g);
                foreach (Component c in Scene.Subtree(g).SelectMany(x => x.components).ToList()) Serializer.FillPlaceholders(c, 0);
                return g;
            }
            catch (Exception e) when (!(e is InvalidDataException)) { throw new InvalidDataException($"Resources/{path}.json: {e.Message}", e); }
            finally { Scene.templateDepth--; }
        }

        static GameObject Create(string name, JsonElement e, Transform parent, List<(Component, JsonElement)> todo)
        {
            GameObject g = new GameObject(name);
            if (parent != null) { g.transform._parent = parent; parent.children.Add(g.transform); }
            if (e.TryGetProperty("layer", out JsonElement layer)) g.layer = layer.GetInt32();
            if (e.TryGetProperty("active", out JsonElement active) && !active.GetBoolean()) g.SetActive(false);
            if (e.TryGetProperty("components", out JsonElement comps))
                foreach (JsonProperty p in comps.EnumerateObject())
                    todo.Add((Scene.AddSilently(g, Serializer.FindType(p.Name) ?? throw new InvalidDataException("no component type " + p.Name)), p.Value));
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonProperty p in children.EnumerateObject()) Create(p.Name, p.Value, g.transform, todo);
            return g;
        }
    }

    internal static partial class Serializer
    {
        static readonly Assembly stub = typeof(Object).Assembly;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int maxPlaceholderDepth = 3;
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == stub ? 0 : 1))
            {
                Type[] all;
                try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                t = all.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x) && (a == stub || x.Namespace == null));
                if (t != null) break;
            }
            return types[name] = t;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsPlain(Type t) => !t.IsAbstract && !t.IsInterface && !t.IsPrimitive && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
            && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != stub && !(t.Namespace ?? "").StartsWith("System");
        /// <summary>
        /// Arrays and lists of arrays or lists count here when their innermost element type does,
        /// though Unity does not serialize such nested containers.
        /// </summary>
        static bool IsSerializable(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || (t.IsArray && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType())) || (IsList(t) && IsSerializable(t.GetGenericArguments()[0]))
            || (t.IsValueType && t.Assembly == stub) || IsPlain(t);

        // Fields Unity would serialize: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (serialized.TryGetValue(type, out FieldInfo[] fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t.Assembly != stub; t = t.BaseType)
                list.AddRange(t.GetFields(Declared).Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType)));
            return serialized[type] = list.ToArray();
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared)) yield return f;
        }

        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        internal static Object NewAsset(Type t, string name) { Object o = (Object)New(t); o.name = name; return o; }

        // Instantiate: serialized fields of game components (all fields of the stand-in's own), references inside the copy remapped.
        internal static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
            {
                IEnumerable<FieldInfo> fields = t.Assembly == stub ? t.GetFields(Declared).Where(f => !f.IsInitOnly) : SerializedFields(t).Where(f => f.DeclaringType == t);
                foreach (FieldInfo f in fields) f.SetValue(dst, Copy(f.GetValue(src), map, 0));
            }
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string || depth > 10) return v;
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (IsList(t)) { IList n = (IList)Activator.CreateInstance(t); foreach (object x in (IList)v) n.Add(Copy(x, map, depth + 1)); return n; }
            if (v is IDictionary d && t.IsGenericType) { IDictionary n = (IDictionary)Activator.CreateInstance(t); foreach (DictionaryEntry e in d) n[e.Key] = Copy(e.Value, map, depth + 1); return n; }
            if (!IsPlain(t)) return v;
            object copy = New(t);
            foreach (FieldInfo f in AllFields(t)) f.SetValue(copy, Copy(f.GetValue(v), map, depth + 1));
            return copy;
        }

        // Never leave a serialized field null: "" for strings, one blank element for arrays/lists, an inert placeholder child for components.
        internal static void FillPlaceholders(Component c, int depth)
        {
            if (c.GetType().Assembly == stub) return;
            FillObject(c, SerializedFields(c.GetType()), c.gameObject, depth);
        }

        static void FillObject(object target, IEnumerable<FieldInfo> fields, GameObject owner, int depth)
        {
            foreach (FieldInfo f in fields)
            {
                object v = f.GetValue(target);
                if (v == null) f.SetValue(target, Blank(f.FieldType, owner, f.Name, depth));
                else if (IsPlain(v.GetType()) && !v.GetType().IsValueType && depth < maxPlaceholderDepth) FillObject(v, PlainFields(v.GetType()), owner, depth + 1);
            }
        }

        static IEnumerable<FieldInfo> PlainFields(Type t) => AllFields(t).Where(f => !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType));

        static object Blank(Type t, GameObject owner, string name, int depth)
        {
            // Unity gives a missing string or array an empty value and leaves object references
            // null; here arrays and lists get one blank element, and components and GameObjects
            // get placeholder children.
            if (t == typeof(string)) return "";
            if (t.IsArray || IsList(t))
            {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                object item = Blank(e, owner, name, depth);
                if (t.IsArray) { Array a = Array.CreateInstance(e, 1); a.SetValue(item, 0); return a; }
                IList l = (IList)Activator.CreateInstance(t); l.Add(item); return l;
            }
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract || depth >= maxPlaceholderDepth) return null;
                if (!owner.inScene) Scene.templateDepth++;
                try
                {
                    GameObject g = new GameObject(name) { placeholder = true, wasActive = false };
                    g.transform._parent = owner.transform;
                    owner.transform.children.Add(g.transform);
                    Object result = g;
                    if (t != typeof(GameObject))
                    {
                        Component c = Scene.AddSilently(g, t);
                        FillPlaceholders(c, depth + 1);
                        result = c;
                    }
                    Scene.Refresh(g);
                    return result;
                }
                finally { if (!owner.inScene) Scene.templateDepth--; }
            }
            if (typeof(Object).IsAssignableFrom(t)) return t.IsAbstract ? null : NewAsset(t, name);
            if (IsPlain(t) && depth < maxPlaceholderDepth)
            {
                object o = New(t);
                FillObject(o, PlainFields(t), owner, depth + 1);
                return o;
            }
            return null;
        }

        // Prefab data: field values by C# name.
        internal static void Apply(object target, JsonElement fields, GameObject root)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                Type type = target.GetType();
                FieldInfo f = null;
                for (Type t = type; t != null && f == null; t = t.BaseType) f = t.GetField(p.Name, Declared);
                if (f != null) f.SetValue(target, Value(p.Value, f.FieldType, f.GetValue(target), root));
                else throw new InvalidDataException($"{type.Name} has no field {p.Name}");
            }
        }

        static object Value(JsonElement e, Type t, object current, GameObject root)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
                case JsonValueKind.Array:
                    if (t.IsArray || IsList(t))
                    {
                        Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                        List<object> items = e.EnumerateArray().Select(x => Value(x, et, null, root)).ToList();
                        if (t.IsArray) { Array a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                        IList l = (IList)Activator.CreateInstance(t); foreach (object x in items) l.Add(x); return l;
                    }
                    float[] n = e.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                    float At(int i) => i < n.Length ? n[i] : 0;
                    if (t == typeof(Color)) return new Color(At(0), At(1), At(2), n.Length > 3 ? n[3] : 1);
                    if (t == typeof(Vector3)) return new Vector3(At(0), At(1), At(2));
                    throw new InvalidDataException("an array can't be a " + t.Name);
                default:
                    if (e.TryGetProperty("prefab", out JsonElement prefab)) return Pick(Resources.LoadPrefab(prefab.GetString(), out _), t);
                    if (e.TryGetProperty("child", out JsonElement child))
                        return Pick(Scene.Subtree(root).FirstOrDefault(g => g.name == child.GetString()) ?? throw new InvalidDataException("no child " + child.GetString()), t);
                    object o = current ?? New(t);
                    Apply(o, e, root);
                    return o;
            }
        }

        static object Pick(GameObject g, Type t) => t == typeof(GameObject) ? g : g.GetComponent(t) ?? throw new InvalidDataException($"{g.name} has no {t.Name}");
    }
}
