// Stand-in for the Unity engine: Camera projection, and blank art placeholders (sprites, materials, renderers, animators) that keep their state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float aspect => (float)Screen.width / Screen.height;
        // The first enabled, active camera made.
        public static Camera main
        {
            // No tag is checked, unlike Unity, where main is the first enabled camera tagged
            // MainCamera.
            get => Scene.cameras.FirstOrDefault(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy);
        }
        float TanHalf => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 local = new Vector3((p.x / Screen.width * 2 - 1) * TanHalf * aspect, (p.y / Screen.height * 2 - 1) * TanHalf, 1);
            return new Ray(transform.position + transform.rotation * (local * nearClipPlane), transform.rotation * local);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((l.x / (l.z * TanHalf * aspect) + 1) / 2 * Screen.width, (l.y / (l.z * TanHalf) + 1) / 2 * Screen.height, l.z);
        }
    }


    public partial class Sprite : Object
    {
        public Texture texture = new Texture();
    }

    public partial class Texture : Object { }

    public partial class Material : Object { }

    public sealed partial class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetFloat(string n, float f) => values[n] = f;
        public void SetTexture(string n, Texture t) => values[n] = t;
    }

    public partial class Renderer : Component
    {
        public Material sharedMaterial = new Material();
        internal Dictionary<string, object> block = new Dictionary<string, object>();
        /// <summary>
        /// Only a setter, which writes sharedMaterial; Unity also has a getter, which gives the
        /// renderer its own copy of the material.
        /// </summary>
        public Material material { set => sharedMaterial = value; }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(properties.values);
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.values.Clear(); foreach (var kv in block) dest.values[kv.Key] = kv.Value; }
    }

    public partial class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = new Vector2(1, 1);
    }

    public enum AnimatorControllerParameterType { Float = 1, Trigger = 9 }

    public partial class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public partial struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    // Keeps the parameters set on it; the current state lasts 1 s and its normalizedTime grows by 1 per second of game time.
    public partial class Animator : Behaviour
    {
        internal Dictionary<string, (AnimatorControllerParameterType type, object value)> values = new Dictionary<string, (AnimatorControllerParameterType, object)>();
        internal float stateTime = Time.time;
        public AnimatorControllerParameter[] parameters => values.Select(kv => new AnimatorControllerParameter { name = kv.Key, type = kv.Value.type }).ToArray();
        void Set(string n, AnimatorControllerParameterType t, object v) => values[n] = (t, v);
        public void SetTrigger(string n) => Set(n, AnimatorControllerParameterType.Trigger, true);
        public void ResetTrigger(string n) => Set(n, AnimatorControllerParameterType.Trigger, false);
        public void SetFloat(string n, float v) => Set(n, AnimatorControllerParameterType.Float, v);
        public void Play(string stateName, int layer = -1, float normalizedTime = 0) { stateTime = Time.time - normalizedTime; }
        /// <summary>
        /// The duration is ignored and the state starts at once, and IsInTransition is fixed at
        /// false, unlike Unity, which blends the two states over that time.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) => Play(stateName, layer);
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { normalizedTime = Time.time - stateTime };
    }
}
