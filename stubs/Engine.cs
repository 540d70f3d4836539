// A stand-in of the Unity engine, not Unity itself: objects, components and behaviours, the
// scene, the engine's frame loop and the player's input, as far as the game's scripts use them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        /// <summary>False for null and for destroyed objects.</summary>
        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject && !Engine.loading) Send(value ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>Calls the engine message of that name, private or public, where the class has one.</summary>
        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            foreach (var required in typeof(T).GetCustomAttributes<RequireComponent>(true))
                if (!components.Any(required.type.IsInstanceOfType)) Add((Component)Activator.CreateInstance(required.type));
            return (T)Add(new T());
        }

        Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour behaviour && this && !Engine.loading) behaviour.Send("OnEnable");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    /// <summary>
    /// The host's side: the scene, the engine's frame loop and the player's input. Not a Unity API.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static bool loading;
        internal static string activeScene = "";

        /// <summary>
        /// Unloads the active scene (OnDisable, then OnDestroy, on each object) and loads the named
        /// one: build creates its objects and sets their fields, then their behaviours are enabled.
        /// </summary>
        public static void LoadScene(string name, Action build)
        {
            var unloaded = objects.ToArray();
            objects.Clear();
            foreach (var obj in unloaded)
            {
                foreach (var behaviour in obj.components.OfType<Behaviour>().Where(b => b.enabled)) behaviour.Send("OnDisable");
                foreach (var behaviour in obj.components.OfType<Behaviour>()) behaviour.Send("OnDestroy");
                obj.destroyed = true;
                obj.components.ForEach(component => component.destroyed = true);
            }
            activeScene = name;
            loading = true;
            build?.Invoke();
            loading = false;
            foreach (var behaviour in Live<Behaviour>()) behaviour.Send("OnEnable");
        }

        /// <summary>
        /// One frame: time and playing sources advance (while the listener is paused, only those
        /// that ignore the pause), then each enabled behaviour gets Start once, then LateUpdate.
        /// </summary>
        public static void Frame(float seconds)
        {
            Time.unscaledDeltaTime = seconds;
            Time.time += seconds * Time.timeScale;
            foreach (var source in Live<AudioSource>().Where(s => !AudioListener.pause || s.ignoreListenerPause))
                source.Advance(seconds);
            foreach (var behaviour in Live<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in Live<MonoBehaviour>()) behaviour.Send("LateUpdate");
        }

        /// <summary>The player presses a key, named by its binding path, such as "&lt;Keyboard&gt;/escape".</summary>
        public static void PressKey(string path) => InputAction.Press(path);

        public static void PauseApplication(bool paused) =>
            objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList().ForEach(b => b.Send("OnApplicationPause", paused));

        static List<T> Live<T>() where T : Behaviour =>
            objects.SelectMany(o => o.components).OfType<T>().Where(b => b.enabled).ToList();
    }

    public sealed class Transform : Component
    {
        public Vector3 position { get; set; }

        /// <summary>Neither rotated nor scaled: a local point is offset by the position.</summary>
        public Vector3 TransformPoint(Vector3 point) => position + point;
    }

    /// <summary>A perspective camera at its position, looking along +z.</summary>
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var offset = position - transform.position;
            var halfHeight = offset.z * MathF.Tan(fieldOfView * MathF.PI / 360f);
            return new Vector3(0.5f + 0.5f * offset.x / (halfHeight * aspect), 0.5f + 0.5f * offset.y / halfHeight, offset.z);
        }
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new();
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out var value) && value;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>The project ships no resources (art is not part of it), so nothing is found.</summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public sealed class Font : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) => this.type = type;
    }
}
