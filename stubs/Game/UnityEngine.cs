// Stand-in for the Unity engine and its Universal Render Pipeline settings: plain objects that hold
// what the mod reads and writes. Nothing is drawn. The host builds the scene, sets Camera.main and
// moves Time on each frame; a transform's position is its place in the world.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        static int _lastId;
        static readonly List<Object> _live = new List<Object>();
        readonly int _id = ++_lastId;
        bool _destroyed;

        public Object() => _live.Add(this);

        public virtual string name { get; set; }
        public int GetInstanceID() => _id;

        /// <summary>
        /// Inactive objects are returned too in this stub, unlike Unity, whose FindObjectsOfType
        /// leaves out objects that are not active.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => _live.OfType<T>().ToArray();

        // a game object goes with its components and children.
        public static void Destroy(Object obj)
        {
            // Removal happens at once here, unlike Unity, which delays destruction until after the
            // current frame's update loop.
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children) Destroy(child.gameObject);
                foreach (var c in go.components) Destroy(c);
            }
            obj._destroyed = true;
            _live.Remove(obj);
        }

        // as in Unity, a destroyed object equals null.
        static bool Gone(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => _id;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }
        public Transform root => parent == null ? this : parent.root;
        public Transform parent
        {
            get => _parent;
            set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); }
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }
        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Time
    {
        public static float unscaledTime, unscaledDeltaTime;
    }

    public static class QualitySettings
    {
        public static float lodBias = 1f;
    }

    public class Camera : Component
    {
        public static Camera main;
        public float farClipPlane = 1000f;
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Component
    {
        public LightType type = LightType.Point;
        public LightShadows shadows;
        public bool enabled = true;
        public float range = 10f;
    }

    public class ReflectionProbe : Component
    {
        public ReflectionProbeMode mode;
        public ReflectionProbeRefreshMode refreshMode;
        public int renders;

        // nothing is drawn; the renders asked for are counted.
        public int RenderProbe() => ++renders;
    }

    public class ParticleSystem : Component
    {
        int _maxParticles = 1000;
        public MainModule main => new MainModule(this);

        // as in Unity, a view of its system: what is set on it is set on the system.
        public struct MainModule
        {
            readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) => _system = system;
            public int maxParticles { get => _system._maxParticles; set => _system._maxParticles = value; }
        }
    }

    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }

    public class SkinnedMeshRenderer : Component
    {
        public SkinQuality quality;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool updateWhenOffscreen, skinnedMotionVectors = true;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }

    public class RenderPipelineAsset : Object { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset currentRenderPipeline;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale = 1f, shadowDistance = 50f;
        public int maxAdditionalLightsCount = 4;
    }
}
