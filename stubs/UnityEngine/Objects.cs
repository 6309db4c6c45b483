// A stand-in for the Unity engine: objects, components, the transform hierarchy,
// MonoBehaviour messages, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Removes the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (Alive(obj) && !Player.doomed.Contains(obj)) Player.doomed.Add(obj);
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (var go in Player.objects)
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is T found) return found;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Player.objects.Add(this);
            Player.roots.Add(transform);
            foreach (var type in components) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // What Unity's RequireComponent attributes bring along with the UI types.
            if (type == typeof(RectTransform) || typeof(Graphic).IsAssignableFrom(type) || type == typeof(Canvas)) MakeRect();
            if (type == typeof(RectTransform)) return transform;
            if ((type == typeof(CanvasScaler) || type == typeof(GraphicRaycaster)) && GetComponent<Canvas>() == null) AddComponent(typeof(Canvas));
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Canvas canvas) ((RectTransform)transform).canvas = canvas;
            if (c is MonoBehaviour m) {
                m.Bind();
                if (activeInHierarchy) m.Wake();
            }
            return c;
        }

        // A Transform becomes a RectTransform in place, keeping its parent, children and position.
        void MakeRect()
        {
            var old = transform;
            if (old is RectTransform) return;
            var rect = new RectTransform { gameObject = this, parentT = old.parentT };
            var siblings = old.Siblings;
            siblings[siblings.IndexOf(old)] = rect;
            foreach (var child in old.children) child.parentT = rect;
            rect.children.AddRange(old.children);
            rect.localScale = old.localScale;
            rect.localPosition = old.localPosition;
            components[components.IndexOf(old)] = rect;
            old.destroyed = true;
            transform = rect;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T found) return found;
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public void SetActive(bool value)
        {
            if (value == active) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Turn(!was);
        }

        // This object's activeInHierarchy has just flipped: the messages for it and everything under it.
        internal void Turn(bool on)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed) {
                    if (on) m.Wake();
                    else {
                        if (m.enabled) Player.Send(m.onDisable);
                        Player.StopAll(m);
                    }
                }
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.Turn(on);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get => on;
            set {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy) Player.Send(value ? m.onEnable : m.onDisable);
            }
        }

        public bool isActiveAndEnabled => on && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken;
        internal Action awake, onEnable, onDisable, update;

        // Unity finds its messages by name, public or not, on the class or any class it derives from.
        internal void Bind()
        {
            // Only these four messages are looked up, so Start, LateUpdate, FixedUpdate and
            // OnDestroy are never sent in this stub, unlike Unity, which calls them.
            awake = Message("Awake");
            onEnable = Message("OnEnable");
            onDisable = Message("OnDisable");
            update = Message("Update");
            if (update != null) Player.behaviours.Add(this);
        }

        Action Message(string name)
        {
            var type = GetType();
            if (!messages.TryGetValue((type, name), out var method)) {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, name)] = method;
            }
            return method == null ? null : (Action)method.CreateDelegate(typeof(Action), this);
        }

        internal void Wake()
        {
            if (!awoken) {
                awoken = true;
                Player.Send(awake);
            }
            if (enabled && !destroyed) Player.Send(onEnable);
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Player.Start(this, routine);
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 local, scale = Vector3.one;

        internal List<Transform> Siblings => parentT != null ? parentT.children : Player.roots;

        public virtual Vector3 localPosition { get => local; set => local = value; }
        public virtual Vector3 localScale { get => scale; set => scale = value; }
        public Transform parent => parentT;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position, lossy = lossyScale;
            bool was = gameObject.activeInHierarchy;
            Siblings.Remove(this);
            parentT = parent;
            Siblings.Add(this);
            if (worldPositionStays) {
                localScale = parent == null ? lossy : Div(lossy, parent.lossyScale);
                position = world;
            }
            if (was != gameObject.activeInHierarchy) gameObject.Turn(!was);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentT)
                if (t == parent) return true;
            return false;
        }

        /// <summary>
        /// Transforms in this stub have no rotation, so position, TransformPoint and SetParent work
        /// only from offsets and per-axis scale, whereas Unity also applies rotation.
        /// </summary>
        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        internal Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        internal Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);
        internal Vector3 InverseTransformPoint(Vector3 p) => Div(p - position, lossyScale);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; }
    }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal bool done;
        internal readonly int started = Time.frameCount;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public class AsyncOperation
    {
        readonly System.Threading.Tasks.Task task;
        internal AsyncOperation(System.Threading.Tasks.Task task) { this.task = task; }
        public bool isDone => task.IsCompleted;
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)Player.clock.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        /// <summary>
        /// Setting this has no effect in this stub, whereas Unity uses it to decide whether the
        /// player keeps running while it is out of focus.
        /// </summary>
        public static bool runInBackground { get; set; }

        /// <summary>Ends <see cref="Player.Run"/> after the current frame.</summary>
        public static void Quit() => Player.quitting = true;

        /// <summary>
        /// The address is only written to standard output, whereas Unity opens it in the system's
        /// browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine(url);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        internal static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    /// <summary>The host's part: the start-up methods, then frames until Application.Quit.</summary>
    public static class Player
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        internal static bool quitting;
        internal static string product = Assembly.GetEntryAssembly()?.GetName().Name ?? "Player";

        public static void Run(Assembly game)
        {
            product = game.GetName().Name;
            quitting = false;
            var starts = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            foreach (var type in game.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a)
                        starts.Add((method, a.loadType));
            foreach (var when in new[] { RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad })
                foreach (var (method, loadType) in starts)
                    if (loadType == when) Send((Action)method.CreateDelegate(typeof(Action)));
            double next = clock.Elapsed.TotalSeconds;
            while (!quitting) {
                Frame();
                // about sixty frames a second on the real clock
                next += 1.0 / 60;
                double wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                else next = clock.Elapsed.TotalSeconds;
            }
            PlayerPrefs.Save();
        }

        /// <summary>One frame: the clock, Update on every active and enabled behaviour, the
        /// coroutines, then the objects destroyed during it.</summary>
        public static void Frame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.unscaledDeltaTime = now - Time.unscaledTime;
            Time.unscaledTime = now;
            Time.frameCount++;
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.isActiveAndEnabled) Send(b.update);
            foreach (var co in running.ToArray())
                if (!co.done && co.started != Time.frameCount && !(co.wait is AsyncOperation op && !op.isDone) && !(co.wait is Coroutine inner && !inner.done)) Advance(co);
            running.RemoveAll(co => co.done);
            while (doomed.Count > 0) {
                var batch = doomed.ToArray();
                doomed.Clear();
                foreach (var o in batch) Kill(o);
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(o => o.destroyed);
        }

        // A message; what it throws is reported and the frame goes on, as in Unity.
        internal static void Send(Action message)
        {
            if (message == null) return;
            try { message(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy) {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            Advance(co);
            if (!co.done) running.Add(co);
            return co;
        }

        // Runs a coroutine on to its next yield; a yielded IEnumerator runs nested at once.
        static void Advance(Coroutine co)
        {
            try {
                while (co.stack.Count > 0) {
                    var top = co.stack.Peek();
                    if (!top.MoveNext()) { co.stack.Pop(); continue; }
                    if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                    co.wait = top.Current;
                    return;
                }
            } catch (Exception e) { Debug.LogException(e); }
            co.done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running)
                if (co.owner == owner) co.done = true;
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go) {
                foreach (var child in go.transform.children.ToArray()) Kill(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (var c in go.components.ToArray()) Bury(c, active);
                go.transform.Siblings.Remove(go.transform);
            } else if (o is Transform) return;
            else if (o is Component c) {
                Bury(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        static void Bury(Component c, bool active)
        {
            if (c is MonoBehaviour m) {
                if (active && m.enabled && m.awoken) Send(m.onDisable);
                StopAll(m);
            }
            c.destroyed = true;
        }
    }
}
