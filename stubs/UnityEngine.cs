// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events), not Unity itself: plain objects, components
// and transforms (positions by translation only), blank assets, and a frame loop, Time.RunFrames, in place of
// Unity's player loop. Only the members that the mod and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; } = "";

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays = true)
        {
            var copy = Copy(original, parent);
            if (worldPositionStays) copy.transform.position = original.transform.position;
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>()) behaviour.Wake();
            return copy;
        }

        /// <summary>
        /// Unlike Unity, which remaps references between objects inside the copied hierarchy to
        /// their copies, this clones components memberwise, so a copied behaviour's fields still
        /// point at the original's objects; only its enabled and started flags are reset.
        /// </summary>
        private static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { layer = original.layer };
            var from = original.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = from.localPosition;
            copy.transform.localRotation = from.localRotation;
            copy.transform.localScale = from.localScale;
            foreach (var component in original.components.Skip(1))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour) behaviour.ClearState();
                copy.components.Add(clone);
            }
            foreach (var child in from.children) Copy(child.gameObject, copy.transform);
            return copy;
        }

        /// <summary>
        /// Unity destroys any Object, components included, at the end of the frame and sends
        /// OnDestroy; here it happens at once, anything but a GameObject is ignored, and the object
        /// is only disabled, stripped of coroutines and detached.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is not GameObject gameObject) return;
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>()) behaviour.Remove();
            gameObject.transform.SetParent(null, false);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            (component as MonoBehaviour)?.Wake();
            return component;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        // Depth first, itself first, as Unity walks a hierarchy.
        public T[] GetComponentsInChildren<T>() => Hierarchy().SelectMany(g => g.components.OfType<T>()).ToArray();

        private IEnumerable<GameObject> Hierarchy() =>
            new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.Hierarchy()));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        private static readonly List<MonoBehaviour> live = new();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new();
        private bool isEnabled;
        private bool started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Send(value ? "OnEnable" : "OnDisable");
            }
        }

        internal void ClearState() => isEnabled = started = false;

        internal void Wake()
        {
            live.Add(this);
            Send("Awake");
            enabled = true;
        }

        internal void Remove()
        {
            enabled = false;
            live.Remove(this);
            routines.RemoveAll(r => r.owner == this);
        }

        private void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        // Runs the coroutine to its first yield; the frames run the rest.
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) routines.Add((this, routine));
        }

        internal static void Frame()
        {
            foreach (var behaviour in live.ToArray().Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in live.ToArray().Where(b => b.enabled)) behaviour.Send("Update");
            foreach (var entry in routines.ToArray())
            {
                if (entry.routine.Current is CustomYieldInstruction { keepWaiting: true } || !routines.Contains(entry)) continue;
                if (!entry.routine.MoveNext()) routines.Remove(entry);
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform parent { get => parentTransform; set => SetParent(value, true); }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        // Turns about the local axis; only Space.Self is called.
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => localRotation *= Quaternion.AngleAxis(angle, axis);
    }

    public enum Space { World, Self }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 right => new(1, 0, 0);
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            var half = angle * MathF.PI / 360f;
            var scale = MathF.Sin(half) / MathF.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            return new(axis.x * scale, axis.y * scale, axis.z * scale, MathF.Cos(half));
        }

        // Degrees, turned about z, then x, then y, as Unity does.
        public static Quaternion Euler(Vector3 euler) =>
            AngleAxis(euler.y, new Vector3(0, 1, 0)) * AngleAxis(euler.x, Vector3.right) * AngleAxis(euler.z, Vector3.forward);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public override string ToString() => $"({x:0.000}, {y:0.000}, {z:0.000}, {w:0.000})";
    }

    public static class Mathf
    {
        public static float Max(params float[] values) => values.Max();
        public static float Min(float a, float b) => Math.Min(a, b);
    }

    public static class Random
    {
        private static readonly System.Random random = new();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        internal static float time { get; private set; }

        // Stand-in only: runs that many frames of that length, as the player loop would.
        public static void RunFrames(int frames, float frameLength)
        {
            for (var i = 0; i < frames; i++)
            {
                deltaTime = frameLength;
                time += frameLength;
                MonoBehaviour.Frame();
            }
        }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        // Linear between keys, held flat past the first and last.
        public float Evaluate(float time)
        {
            // Unity's curve interpolates with each key's tangents, so values between keys can
            // differ from this straight line.
            var next = Array.FindIndex(keys, k => k.time >= time);
            if (next <= 0) return next == 0 ? keys[0].value : keys[^1].value;
            var previous = keys[next - 1];
            return previous.value + (keys[next].value - previous.value) * (time - previous.time) / (keys[next].time - previous.time);
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSeconds : CustomYieldInstruction
    {
        private readonly float end;
        public WaitForSeconds(float seconds) => end = Time.time + seconds;
        public override bool keepWaiting => Time.time < end;
    }

    public class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public struct Color
    {
        public float r, g, b, a;
    }

    public class Texture : Object { }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            properties = new(source.properties);
        }

        public Color color { get; set; }
        public void SetFloat(string name, float value) => properties[name] = value;
        public float GetFloat(string name) => properties.TryGetValue(name, out var value) ? (float)value : 0f;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out var value) ? (Texture)value : null;
        public void SetColor(string name, Color value) => properties[name] = value;
    }

    public class MeshFilter : Component
    {
        /// <summary>
        /// Unity's mesh getter makes a copy of the shared mesh on first use; here mesh and
        /// sharedMesh are the same object.
        /// </summary>
        public Mesh mesh { get; set; }
        public Mesh sharedMesh => mesh;
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Unity's materials getter returns a new array of per-renderer copies; here it returns the
        /// stored array, the same one sharedMaterials gives.
        /// </summary>
        public Material[] materials { get; set; } = Array.Empty<Material>();
        public Material[] sharedMaterials => materials;
        public Material material { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
    }

    public class MeshRenderer : Renderer { }

    // A placeholder bundle file lists its asset paths, one a line; each loads as a blank asset of that name.
    public class AssetBundle : Object
    {
        private string[] paths;

        public static AssetBundle LoadFromFile(string path) =>
            new() { name = Path.GetFileName(path), paths = File.ReadAllLines(path) };

        public T LoadAsset<T>(string name) where T : Object, new() =>
            paths.Contains(name) ? new T { name = Path.GetFileNameWithoutExtension(name) } : null;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;
        public void AddListener(UnityAction call) => listeners += call;
        public void RemoveListener(UnityAction call) => listeners -= call;
        public void Invoke() => listeners?.Invoke();
    }
}
