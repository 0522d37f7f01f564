// Stand-in for the Unity engine: objects, components, behaviours, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // Like Unity's: a destroyed object tests false, as null does.
        public static implicit operator bool(Object o) { return o != null && !o.destroyed; }

        /// <summary>
        /// Destruction takes effect at once and OnDestroy is not sent, unlike Unity, which defers
        /// destruction until after the current frame's Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
                return;
            obj.destroyed = true;
            var go = obj as GameObject;
            var component = obj as Component;
            if (go != null)
            {
                foreach (var c in go.components)
                    c.destroyed = true;
                foreach (var child in go.transform.children.ToArray())
                    Destroy(child.gameObject);
                go.transform.parent = null;
            }
            else if (component != null)
            {
                component.gameObject.components.Remove(component);
            }
        }

        // Clones the hierarchy; the clone's fields that pointed into the original point into the clone.
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = Copy(original, map);
            clone.name = original.name + "(Clone)";
            clone.transform.parent = parent;
            foreach (var pair in map)
            {
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            }
            // Awake is sent to every cloned behaviour, even on inactive objects, unlike Unity,
            // which waits until such an object is activated.
            foreach (var behaviour in map.Values.OfType<MonoBehaviour>())
                Engine.Send(behaviour, "Awake");
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name);
            go.SetActive(original.activeSelf);
            map[original] = go;
            foreach (var c in original.components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                go.Add(copy);
                map[c] = copy;
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, map).transform.parent = go.transform;
            return go;
        }

        // As Unity's serializer: the engine's own state, and a script's public fields.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || !field.IsPublic && type.Assembly != typeof(Object).Assembly)
                        continue;
                    object value = field.GetValue(from);
                    Object mapped;
                    if (value is Object && map.TryGetValue((Object)value, out mapped))
                        value = mapped;
                    // Arrays and lists are assigned by reference, so the clone shares them with
                    // the original, unlike Unity's serializer, which copies them; private script
                    // fields marked for serialization are skipped here.
                    field.SetValue(to, value);
                }
            }
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            Add(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; }

        /// <summary>
        /// Only this object's flag changes, so its children stay live in the engine loop, unlike
        /// Unity, where an inactive parent deactivates its whole hierarchy.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Add(component);
            // Awake is sent even when the object is inactive, and OnEnable never is, unlike Unity.
            Engine.Send(component, "Awake");
            return component;
        }

        // A Transform added, such as a RectTransform, takes the place of the one the object had.
        internal void Add(Component component)
        {
            component.gameObject = this;
            var t = component as Transform;
            if (t != null)
            {
                components.Remove(transform);
                transform = t;
            }
            components.Add(component);
        }

        internal IEnumerable<GameObject> Hierarchy()
        {
            return new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.Hierarchy()));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return GetComponentsInChildren<T>().FirstOrDefault(); }

        /// <summary>
        /// Inactive objects are included, unlike Unity's overload without includeInactive, which
        /// skips them; Program checks activeSelf itself.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return gameObject.Hierarchy().SelectMany(go => go.components).OfType<T>().ToArray();
        }
    }

    public class Transform : Component
    {
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // Setting the parent keeps the local values.
        public Transform parent
        {
            get { return parentTransform; }
            // Unity's parent setter keeps the world position instead.
            set
            {
                if (parentTransform)
                    parentTransform.children.Remove(this);
                parentTransform = value;
                if (value)
                    value.children.Add(this);
            }
        }

        public Vector3 position
        {
            get { return parent ? parent.TransformPoint(localPosition) : localPosition; }
            set { localPosition = parent ? parent.InverseTransformPoint(value) : value; }
        }

        public Quaternion rotation
        {
            get { return parent ? parent.rotation * localRotation : localRotation; }
            set { localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value; }
        }

        public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }

        internal Vector3 TransformPoint(Vector3 p)
        {
            return position + rotation * new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
        }

        Vector3 InverseTransformPoint(Vector3 p)
        {
            p = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
    }

    public class RectTransform : Transform
    {
    }

    public class MonoBehaviour : Component
    {
        // Runs the routine up to its first yield now, and on from the frames after.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            coroutine.Advance();
            if (!coroutine.done)
                Engine.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        int frame;
        float wakeTime;

        internal void Advance()
        {
            frame = Engine.frame;
            done = !routine.MoveNext();
            var wait = routine.Current as WaitForSeconds;
            if (wait != null)
                wakeTime = Time.time + wait.seconds;
        }

        // Once a frame: not in the frame it last ran, and not before what it yielded is over.
        internal bool Ready()
        {
            var inner = routine.Current as Coroutine;
            return frame != Engine.frame && (inner != null ? inner.done : Time.time >= wakeTime);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 0.02 s, unlike Unity, where deltaTime varies with the frame
        /// rate.
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
    }

    // What Unity finds in a project's Resources folders; Add stands in for the asset files.
    public static class Resources
    {
        static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // An asset is not part of the scene: its behaviours don't run.
        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
            var go = asset as GameObject;
            if (go != null)
            {
                foreach (var o in go.Hierarchy())
                    Engine.objects.Remove(o);
            }
        }

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            assets.TryGetValue(path, out asset);
            return asset as T;
        }
    }

    // The player loop that Unity runs: one call is one frame of Time.deltaTime.
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frame;
        static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        public static void Frame()
        {
            frame++;
            objects.RemoveAll(o => !o);
            var behaviours = Live().OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours)
            {
                if (b && started.Add(b))
                    Send(b, "Start");
            }
            Physics.Step();
            foreach (var b in behaviours.Where(b => b))
                Send(b, "Update");
            foreach (var c in coroutines.ToArray())
            {
                if (c.owner && c.Ready())
                    c.Advance();
            }
            coroutines.RemoveAll(c => c.done || !c.owner);
            Time.time += Time.deltaTime;
        }

        internal static IEnumerable<Component> Live()
        {
            return objects.Where(o => o && o.activeSelf).SelectMany(o => o.components).ToList();
        }

        internal static void Send(Component target, string message, params object[] args)
        {
            var method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (target is MonoBehaviour && method != null)
                method.Invoke(target, args);
        }
    }
}
