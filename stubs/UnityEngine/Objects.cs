// Stand-in for the Unity engine: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour, attributes, Debug.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        string _name;
        internal bool destroyed;
        public virtual string name { get => _name ?? ""; set => _name = value; }
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o == null ? destroyed : ReferenceEquals(this, o) || (o is Object u && u.destroyed && destroyed);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Scene.Clone(original);
        public static void Destroy(Object obj) => Scene.Destroy(obj);
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Scene.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().Concat(Scene.objects.Where(g => g.activeInHierarchy).OfType<T>()).ToArray();
        internal virtual Object CloneAsset() { Object o = (Object)MemberwiseClone(); o.name = name + "(Clone)"; return o; }
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene, placeholder, wasActive;
        bool _activeSelf = true;
        public Transform transform { get; internal set; }
        public int layer;
        public GameObject(string name)
        {
            this.name = name;
            inScene = Scene.templateDepth == 0;
            wasActive = inScene;
            if (inScene) Scene.objects.Add(this);
            transform = new Transform();
            Attach(transform);
        }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => inScene && !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Scene.Refresh(this);
        }
        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform) components.Insert(0, c); else components.Add(c);
            if (inScene) Scene.Register(c);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = Scene.AddSilently(this, type);
            Serializer.FillPlaceholders(c, 0);
            Scene.Wake(c);
            return c;
        }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    }

    public partial class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        /// <summary>
        /// Only the getter is overridden, so setting name on a component goes to the inherited
        /// setter and leaves the game object's name unchanged. In Unity, setting a component's name
        /// renames its game object.
        /// </summary>
        public override string name { get => gameObject.name; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.wasActive && awoken && !gameObject.placeholder) Scene.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public partial class MonoBehaviour : Behaviour { }


    public partial class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// parent can only be read in this stub, while Unity also lets it be assigned, like
        /// SetParent(p).
        /// </summary>
        public Transform parent { get => _parent; }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? local : _parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        public void LookAt(Vector3 target, Vector3 worldUp) { Vector3 d = target - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (gameObject != null) Scene.Refresh(gameObject);
        }
        internal virtual void CopyFrom(Transform t) { localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale; }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            if (t is RectTransform r) sizeDelta = r.sizeDelta;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }

    public static partial class Debug
    {
        /// <summary>
        /// Writes only the message to standard output, with no stack trace and no log event, unlike
        /// Unity's Debug.Log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
    }
}
