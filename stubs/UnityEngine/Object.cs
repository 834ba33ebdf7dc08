// Stand-in for the Unity engine, which this machine lacks: only the members the project calls, plus
// the host's part (Host: the scene's frame loop and coroutines; settable Screen, Input and folders).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        public virtual string name { get; set; }
        public int GetInstanceID() { return id; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) ? IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject go = original as GameObject;
            // For a component this gives a shallow copy of that component alone, still attached to
            // the same GameObject. Unity instead clones the whole GameObject and returns the
            // matching component on the copy.
            return go != null ? (T)(Object)Clone(go, null) : (T)original.MemberwiseClone();
        }

        static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject go = new GameObject(parent == null ? original.name + "(Clone)" : original.name);
            go.transform.SetParent(parent);
            // Cloned components get no Awake call here, whereas Unity calls Awake on the
            // components of an instantiated active object.
            foreach (Component c in original.components.Skip(1))
            {
                Component copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                go.components.Add(copy);
            }
            foreach (Transform child in original.transform.children)
                Clone(child.gameObject, go.transform);
            go.SetActive(original.activeSelf);
            return go;
        }

        /// <summary>
        /// Destroy acts at once here. In Unity, the destruction is delayed until after the current
        /// Update loop.
        /// </summary>
        public static void Destroy(Object obj) { DestroyImmediate(obj); }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                obj.destroyed = true;
                Component c = obj as Component;
                if (c != null) { c.gameObject.components.Remove(c); Host.Send(c, "OnDestroy"); }
                return;
            }
            foreach (Transform child in go.transform.children.ToList())
                DestroyImmediate(child.gameObject);
            go.transform.SetParent(null);
            go.destroyed = true;
            GameObject.scene.Remove(go);
            foreach (Component c in go.components.ToList())
            {
                c.destroyed = true;
                Host.Send(c, "OnDestroy");
            }
        }

        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            components.Add(new RectTransform { gameObject = this });
            if (inScene) scene.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only the flag changes here. Unity also calls OnEnable or OnDisable on the object's
        /// behaviours, and stops their coroutines when the object is deactivated.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            // Awake runs at once here, even on an inactive GameObject, while Unity defers it until
            // the object becomes active.
            Host.Send(c, "Awake");
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        /// <summary>
        /// Inactive children are searched too here. Unity's overload without includeInactive skips
        /// inactive GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
                if (found == null) found = child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        /// <summary>Active objects only; a name with '/' is matched as the end of a hierarchy path.</summary>
        public static GameObject Find(string name)
        {
            return scene.FirstOrDefault(g => g.activeInHierarchy && ("/" + g.transform.path).EndsWith("/" + name));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal Coroutine waitFor;
        internal bool done;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    /// <summary>
    /// The host's part, which Unity does: calls Awake, Start, Update and OnDestroy, steps coroutines
    /// frame by frame, and clears the scene between runs.
    /// </summary>
    public static class Host
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static void Send(Component c, string message)
        {
            MethodInfo m = null;
            for (Type t = c.GetType(); m == null && t != null; t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, null);
                IEnumerator routine = result as IEnumerator;
                if (routine != null) Host.StartCoroutine((MonoBehaviour)c, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (co.owner == null || co.stack.Count == 0) { co.done = true; break; }
                if (co.waitFor != null && !co.waitFor.done) return;
                co.waitFor = null;
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogError(e); co.done = true; break; }
                if (!moved) { co.stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    co.stack.Push((IEnumerator)current);
                    continue;
                }
                co.waitFor = current as Coroutine;
                return;
            }
            coroutines.Remove(co);
        }

        /// <summary>One frame: Start (once) and Update of every active behaviour, then the coroutines.</summary>
        public static void Frame()
        {
            foreach (GameObject go in GameObject.scene.ToList())
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (b.destroyed || !b.enabled || !go.activeInHierarchy) continue;
                    if (!b.started) { b.started = true; Send(b, "Start"); }
                    if (!b.destroyed) Send(b, "Update");
                }
            foreach (Coroutine co in coroutines.ToList())
                Step(co);
        }

        /// <summary>Runs frames until no coroutine is left, or maxFrames have run.</summary>
        public static void Run(int maxFrames = 100000)
        {
            do Frame(); while (coroutines.Count > 0 && --maxFrames > 0 && Sleep());
        }

        static bool Sleep() { System.Threading.Thread.Sleep(1); return true; }

        public static void Reset()
        {
            foreach (GameObject go in GameObject.scene.ToList())
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            coroutines.Clear();
        }
    }
}
