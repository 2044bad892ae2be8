// Stand-in for the Unity engine: the frame loop, the scene's bookkeeping, Time and Screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The host's side of the stand-in (not a Unity type).
    public static partial class Engine
    {
        public static string resourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
        const double frameSeconds = 1.0 / 60.0;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double nextFrameEnd = -1;

        /// <summary>
        /// Each frame runs only Start, mouse enter and exit, Update and LateUpdate, then sleeps to
        /// hold about 60 frames a second. Unity also runs FixedUpdate, coroutines and rendering,
        /// which this stub never does.
        /// </summary>
        public static void Frame()
        {
            Input.BeginFrame();
            Time.Advance();
            Scene.behaviours.RemoveAll(b => b.destroyed);
            Scene.colliders.RemoveAll(c => c.destroyed);
            foreach (MonoBehaviour b in Scene.behaviours.ToArray())
            {
                if (!b.started && b.awoken && Live(b)) { b.started = true; Scene.Send(b, "Start"); }
            }
            Scene.MouseEvents();
            foreach (MonoBehaviour b in Scene.behaviours.ToArray()) if (b.started && Live(b)) Scene.Send(b, "Update");
            foreach (MonoBehaviour b in Scene.behaviours.ToArray()) if (b.started && Live(b)) Scene.Send(b, "LateUpdate");
            double now = clock.Elapsed.TotalSeconds;
            if (nextFrameEnd < 0 || nextFrameEnd < now - 0.1) nextFrameEnd = now;
            nextFrameEnd += frameSeconds;
            if (nextFrameEnd > now) Thread.Sleep(TimeSpan.FromSeconds(nextFrameEnd - now));
        }
        static bool Live(MonoBehaviour b) => !b.destroyed && !b.gameObject.placeholder && b.enabled && b.gameObject.activeInHierarchy;

        public static void Reset()
        {
            foreach (GameObject g in Scene.objects) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; }
            foreach (GameObject g in Resources.cache.Values.OfType<GameObject>().SelectMany(Scene.Subtree).ToList())
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            Scene.objects.Clear(); Scene.behaviours.Clear(); Scene.colliders.Clear(); Scene.cameras.Clear();
            Resources.cache.Clear();
            Scene.hover = null;
            Scene.reported.Clear();
            Time.Reset();
            Input.Reset();
            Random.Reseed();
            nextFrameEnd = -1;
        }
    }

    internal static partial class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        internal static int templateDepth;
        internal static GameObject hover;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly HashSet<string> reported = new HashSet<string>();

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour b) behaviours.Add(b);
            if (c is Collider col) colliders.Add(col);
            if (c is Camera cam) cameras.Add(cam);
        }

        internal static IEnumerable<GameObject> Subtree(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children.ToList()) foreach (GameObject d in Subtree(c.gameObject)) yield return d;
        }

        // Adds a component without any message (Awake comes from Wake or Refresh).
        internal static Component AddSilently(GameObject g, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(g.transform)) return g.transform;
                Transform old = g.transform, t = (Transform)Activator.CreateInstance(type, true);
                t.CopyFrom(old);
                t._parent = old._parent;
                if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = t;
                foreach (Transform ch in old.children) { ch._parent = t; t.children.Add(ch); }
                g.components.Remove(old);
                old.destroyed = true;
                g.transform = t;
                g.Attach(t);
                return t;
            }
            if (typeof(UI.Graphic).IsAssignableFrom(type)) AddSilently(g, typeof(RectTransform));
            Component c = (Component)Activator.CreateInstance(type, true);
            g.Attach(c);
            return c;
        }

        internal static void Wake(Component c)
        {
            GameObject g = c.gameObject;
            if (!g.wasActive || !g.activeInHierarchy || c.awoken) return;
            c.awoken = true;
            if (g.placeholder) return;
            Send(c, "Awake");
            if (c is Behaviour b && b.enabled) Send(c, "OnEnable");
        }

        // Sends Awake/OnEnable/OnDisable to the objects whose activeInHierarchy changed.
        internal static void Refresh(GameObject root)
        {
            foreach (GameObject g in Subtree(root))
            {
                bool now = g.activeInHierarchy;
                if (now == g.wasActive) continue;
                g.wasActive = now;
                foreach (Component c in g.components.ToList())
                {
                    if (now && !c.awoken) { Wake(c); continue; }
                    if (c is Behaviour b && b.enabled && !g.placeholder) Send(c, now ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal static void Send(Component c, string message)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t.Assembly != typeof(Scene).Assembly; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, message)] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                // An exception from a message is printed only once for each type, message and
                // exception type, and later ones are dropped, unlike Unity, which logs each
                // occurrence.
                if (reported.Add(type.Name + message + inner.GetType()))
                    Console.Error.WriteLine($"{inner.GetType().Name} in {type.Name}.{message}: {inner.Message}\n"
                        + string.Join("\n", (inner.StackTrace ?? "").Split('\n').Where(l => !l.Contains("System.Reflection") && !l.Contains("InvokeStub"))));
            }
        }

        internal static void SendAll(GameObject g, string message)
        {
            if (g.placeholder) return;
            foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) Send(b, message);
        }

        /// <summary>
        /// Only OnMouseEnter and OnMouseExit are sent here, unlike Unity, which also sends
        /// OnMouseOver, OnMouseDown, OnMouseUp and OnMouseDrag.
        /// </summary>
        internal static void MouseEvents()
        {
            Camera cam = Camera.main;
            GameObject now = null;
            if (cam != null && Physics.Nearest(cam.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity, Physics.DefaultRaycastLayers, out RaycastHit hit))
                now = hit.collider.gameObject;
            if (now == hover) return;
            if (hover != null) SendAll(hover, "OnMouseExit");
            hover = now;
            if (now != null) SendAll(now, "OnMouseEnter");
        }

        /// <summary>
        /// Destruction happens at once here, with OnDisable and OnDestroy sent during the call,
        /// unlike Unity, which delays it to the end of the frame. Destroying a Transform is
        /// silently ignored, where Unity logs an error.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject root)
            {
                List<GameObject> all = Subtree(root).ToList();
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                root.transform._parent?.children.Remove(root.transform);
                root.transform._parent = null;
                if (hover != null && all.Contains(hover)) hover = null;
            }
            else if (obj is Component c && !(c is Transform)) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            else if (!(obj is Component)) obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            GameObject g = c.gameObject;
            if (!g.placeholder)
            {
                if (g.wasActive && c is Behaviour b && b.enabled && c.awoken) Send(c, "OnDisable");
                if (c.awoken) Send(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        // Instantiate: copies the hierarchy, its components and their fields, at the original's world position; Awake/OnEnable follow.
        internal static Object Clone(Object original)
        {
            GameObject src = original is GameObject go ? go : original is Component comp ? comp.gameObject : null;
            if (src == null) return original.CloneAsset();
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject copy = CopyObject(src, map, pairs);
            copy.name = src.name + "(Clone)";
            copy.placeholder = false;
            foreach (var (s, d) in pairs) Serializer.CopyFields(s, d, map);
            copy.transform.position = src.transform.position;
            copy.transform.rotation = src.transform.rotation;
            Refresh(copy);
            return (Object)map[original];
        }

        static GameObject CopyObject(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject g = new GameObject(src.name) { layer = src.layer, placeholder = src.placeholder };
            g.wasActive = false;
            if (!src.activeSelf) g.SetActive(false);
            map[src] = g;
            foreach (Component c in src.components)
            {
                Component n = AddSilently(g, c.GetType());
                map[c] = n;
                if (n is Transform nt) nt.CopyFrom((Transform)c);
                else pairs.Add((c, n));
            }
            foreach (Transform child in src.transform.children)
            {
                Transform ct = CopyObject(child.gameObject, map, pairs).transform;
                ct._parent = g.transform;
                g.transform.children.Add(ct);
            }
            return g;
        }
    }

    public static partial class Time
    {
        public static float timeScale { get; set; } = 1;
        /// <summary>
        /// deltaTime is a fixed 1/60 of a second times timeScale, and unscaledDeltaTime is a fixed
        /// 1/60, unlike Unity, which measures the real frame time.
        /// </summary>
        public static float deltaTime => 1f / 60f * timeScale;
        public static float unscaledDeltaTime => 1f / 60f;
        public static float time { get; private set; }
        internal static void Advance() { time += deltaTime; }
        internal static void Reset() { time = 0; timeScale = 1; }
    }

    public static partial class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, unlike Unity, which reports the actual screen or
        /// window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }
}
