// Stand-in for the Unity engine's objects, components and static services: not Unity, only what
// the game's scripts call and what the example needs to build a scene. Engine.cs plays it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);

        /// <summary>
        /// Empty body here; in Unity the object would survive scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Copies only the name, position and rotation; Unity's Instantiate also clones the
        /// components and children, which this stub leaves out.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            return copy;
        }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelf = true;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }

        /// <summary>
        /// Always the default Scene here, while Unity returns the scene the object belongs to.
        /// </summary>
        public SceneManagement.Scene scene => default;

        public bool active
        {
            get => activeSelf;
            set
            {
                activeSelf = value;
                if (value) Engine.Activated(this);
            }
        }

        internal bool activeInHierarchy => activeSelf && (transform.parentTransform is null || transform.parentTransform.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.Added(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.Find(c => c is T) as T;
    }

    public class Component : Object
    {
        internal bool awoken, started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPosition;
        private Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set { if (value.sqrMagnitude > 0) rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right => rotation * Vector3.right;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        // Keeps the world position and rotation, as Unity does by default.
        public void SetParent(Transform newParent)
        {
            var (worldPosition, worldRotation) = (position, rotation);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }

        public void Rotate(float x, float y, float z) => localRotation *= Quaternion.Euler(x, y, z);

        public void LookAt(Transform target) => forward = target.position - position;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class Tooltip : Attribute
    {
        public Tooltip(string tooltip) { }
    }

    public static class Time
    {
        /// <summary>
        /// A constant 0.02 in this stub; in Unity fixedDeltaTime is a property that can be set.
        /// </summary>
        public const float fixedDeltaTime = 0.02f;

        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float timeSinceLevelLoad { get; internal set; }
        public static float realtimeSinceStartup => Engine.RealTime;
    }

    public static class Application
    {
        public static bool isPlaying => Engine.Playing;

        public static void Quit()
        {
            Engine.QuitRequested = true;
            Console.WriteLine("quit: the game asked to quit");
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("log: " + message);
    }

    public static class Random
    {
        /// <summary>
        /// NextSingle stays below 1, so maxInclusive itself is never returned, unlike Unity's float
        /// Range, which can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + System.Random.Shared.NextSingle() * (maxInclusive - minInclusive);
    }

    public struct LayerMask
    {
        // The project's layers: 3 is its own "Wall", the others are Unity's built-in ones.
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "Wall", "Water", "UI" };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var layer in layerNames)
                if (Array.IndexOf(names, layer) is var index && index >= 0) mask |= 1 << index;
            return mask;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { }
}
