// Stand-in for the Unity engine: no engine runs here and no scene or prefab is shipped. It keeps the
// object tree, sends Awake, OnEnable, OnDisable, Start, Update and OnDestroy as Unity does, runs
// coroutines, and logs to the console. Every object acts as if its prefab held what the code asks
// of it: FindChild makes a missing child and GetComponent adds a missing component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

#pragma warning disable 660, 661
namespace UnityEngine
{
    public class Object
    {
        string ownName;
        internal bool destroyed;

        public virtual string name
        {
            get { return ownName; }
            set { ownName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            // Copies only names, active flags and the child tree, not components, unlike Unity's
            // Instantiate, which clones every component together with its field values.
            GameObject copy = copyTree(original, parent);
            copy.name += "(Clone)";
            return copy;
        }

        static GameObject copyTree(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { active = original.active };
            foreach (Transform child in original.transform)
                copyTree(child.gameObject, copy.transform);
            copy.transform.SetParent(parent);
            return copy;
        }

        public static void DestroyImmediate(GameObject obj)
        {
            obj.transform.detach();
            foreach (Component component in obj.GetComponentsInChildren<Component>(true))
                component.destroyed = component.gameObject.destroyed = true;
            foreach (MonoBehaviour behaviour in obj.GetComponentsInChildren<MonoBehaviour>(true))
            {
                behaviour.sync();
                if (behaviour.awoken)
                    behaviour.send("OnDestroy");
            }
        }
    }

    public class GameObject : Object
    {
        internal bool active = true;
        readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Transform.roots.Add(transform);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(true))
                behaviour.sync();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            (component as MonoBehaviour)?.sync();
            return component;
        }

        public T GetComponent<T>() where T : Component, new()
        {
            // A missing component is added and returned here, unlike Unity, where GetComponent
            // gives null.
            return components.OfType<T>().FirstOrDefault() ?? AddComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return new T[0];
            return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public static GameObject Find(string path)
        {
            // Matches only a path that starts at a root, unlike Unity, where a plain name finds an
            // active object at any depth.
            Transform found = Transform.find(Transform.roots, path);
            return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component, new()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component, IEnumerable
    {
        /// <summary>The scene's root objects, in the order they were made.</summary>
        public static readonly List<Transform> roots = new List<Transform>();
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            detach();
            parent = newParent;
            (parent == null ? roots : parent.children).Add(this);
            // Its new place may change whether it is active in the hierarchy.
            gameObject.SetActive(gameObject.active);
        }

        internal void detach()
        {
            (parent == null ? roots : parent.children).Remove(this);
        }

        public Transform Find(string path)
        {
            return find(children, path);
        }

        internal static Transform find(List<Transform> level, string path)
        {
            Transform found = null;
            foreach (string part in path.Split('/'))
            {
                found = level.Find(t => t.name == part);
                if (found == null)
                    return null;
                level = found.children;
            }
            return found;
        }

        /// <summary>Find that makes each missing child on the way, blank and active.</summary>
        public Transform FindChild(string path)
        {
            // Unity's FindChild instead gives null for a missing child.
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = found.Find(part);
                if (next == null)
                {
                    next = new GameObject(part).transform;
                    next.SetParent(found);
                }
                found = next;
            }
            return found;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class Behaviour : Component
    {
        bool enabledSelf = true;

        public bool enabled
        {
            get { return enabledSelf; }
            set { enabledSelf = value; (this as MonoBehaviour)?.sync(); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        bool started, live;
        readonly List<(IEnumerator routine, int frame, float time)> routines = new List<(IEnumerator, int, float)>();

        /// <summary>Sends Awake, OnEnable and OnDisable as the object's state now calls for.</summary>
        internal void sync()
        {
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                send("Awake");
            }
            if (!active)
                routines.Clear();
            if (live != (active && enabled))
            {
                live = !live;
                send(live ? "OnEnable" : "OnDisable");
            }
        }

        internal void send(string message)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }

        public void StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
                Debug.Log("Coroutine couldn't be started because the game object '" + gameObject.name + "' is inactive!");
            else if (routine.MoveNext() && gameObject.activeInHierarchy)
                routines.Add((routine, Time.frameCount + 1, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        internal void frame()
        {
            if (live && !started)
            {
                started = true;
                send("Start");
            }
            if (live)
                send("Update");
        }

        internal void resume()
        {
            foreach (var waiting in routines.ToList())
            {
                if (routines.Contains(waiting) && Time.frameCount >= waiting.frame && Time.time >= waiting.time)
                {
                    routines.Remove(waiting);
                    StartCoroutine(waiting.routine);
                }
            }
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float time, deltaTime;
        public static int frameCount;

        /// <summary>Runs one frame of the given length: Start where due, Update, then coroutines.</summary>
        public static void RunFrame(float seconds)
        {
            time += seconds;
            deltaTime = seconds;
            frameCount++;
            List<MonoBehaviour> behaviours = Transform.roots.ToList().SelectMany(r => r.gameObject.GetComponentsInChildren<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours)
                behaviour.frame();
            foreach (MonoBehaviour behaviour in behaviours)
                behaviour.resume();
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void Play()
        {
            // Only logs the clip's name; Unity plays the sound.
            Debug.Log("play " + clip.name);
        }
    }

    public static class Resources
    {
        /// <summary>A text asset is read from Resources/ beside the program; anything else is a blank placeholder.</summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            // Every call gives a new object, unlike Unity, which returns null for a path with no
            // asset; a text asset whose file is missing throws here.
            T asset = new T { name = Path.GetFileName(path) };
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (asset is TextAsset text)
                text.text = File.ReadAllText(file);
            if (asset is GameObject prefab)
                Transform.roots.Remove(prefab.transform);
            return asset;
        }
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitting?.Invoke();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
