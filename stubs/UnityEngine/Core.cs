// Stand-in for the Unity engine (UnityEngine): objects, components, scene and frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.EventSystems;

#pragma warning disable 660, 661
namespace UnityEngine
{
    /// <summary>Base of engine objects; a destroyed object compares equal to null and is false.</summary>
    public class Object
    {
        internal bool destroyed;
        static int count;
        readonly int id = ++count;

        public virtual string name { get; set; }

        public int GetInstanceID() => id;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static T FindObjectOfType<T>() where T : Object => Engine.all.OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.all.OfType<T>().ToArray();
    }

    /// <summary>A scene object: a Transform plus components.</summary>
    public class GameObject : Object
    {
        readonly List<Component> comps = new List<Component>();

        public Transform transform { get; }

        /// <summary>Creates the object in the loaded scene.</summary>
        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        /// <summary>Adds a component; its Awake, OnEnable and Start run in the next Engine.Frame.</summary>
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            comps.Add(c);
            Engine.all.Add(c);
            Engine.fresh.Add(c);
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                foreach (var f in t.GetFields(Engine.Fields | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && f.GetValue(c) == null)
                    {
                        var ft = f.FieldType;
                        object v = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : ft == typeof(UnityEvent) ? (object)new UnityEvent() : null;
                        if (v != null) f.SetValue(c, v);
                    }
                }
            }
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

        /// <summary>Searches this object, then its children depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            var t = GetComponent<T>();
            for (int i = 0; t == null && i < transform.children.Count; i++)
            {
                t = transform.children[i].gameObject.GetComponentInChildren<T>();
            }
            return t;
        }

        public static GameObject Find(string name) => Engine.objects.Find(o => o.name == name);

        /// <summary>Calls the named method on every component, with the value if it takes a parameter.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in comps.ToArray()) Engine.Send(c, methodName, value);
        }
    }

    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        internal bool awake, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        /// <summary>Searches this object, then up its parents.</summary>
        public T GetComponentInParent<T>()
        {
            var t = GetComponent<T>();
            return t != null || transform.parent is null ? t : transform.parent.GetComponentInParent<T>();
        }
    }

    /// <summary>A component that can be enabled; the change calls OnEnable or OnDisable once awake.</summary>
    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (awake && !destroyed) Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    /// <summary>Base of scripts: repeating invokes and coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        public void InvokeRepeating(string methodName, float delay, float rate)
        {
            Engine.invokes.Add(new Engine.Job { owner = this, method = methodName, due = Engine.time + delay, rate = rate });
        }

        public void CancelInvoke() => Engine.invokes.RemoveAll(j => j.owner == (object)this);

        /// <summary>Runs the routine up to its first yield; a yielded WWW resumes when done, anything else next frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var j = new Engine.Job { owner = this, routine = routine };
            Engine.routines.Add(j);
            Engine.Step(j);
        }
    }

    /// <summary>Position and rotation, local to the parent (no scale).</summary>
    public class Transform : Component
    {
        Transform up;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>Setting keeps the world position and rotation.</summary>
        public Transform parent
        {
            get => up;
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                up?.children.Remove(this);
                up = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            get => up is null ? localPosition : up.TransformPoint(localPosition);
            set => localPosition = up is null ? value : up.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => up is null ? localRotation : up.rotation * localRotation;
            set => localRotation = up is null ? value : Quaternion.Inverse(up.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 p) => rotation * p + position;
        public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);
    }

    /// <summary>Host side of the stand-in: runs frames and scenes for the player (not part of Unity).</summary>
    public static class Engine
    {
        /// <summary>A repeating invoke or a running coroutine.</summary>
        internal class Job
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float rate;
            public IEnumerator routine;
            public int frame;
        }

        internal const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> all = new List<Component>(), fresh = new List<Component>();
        internal static readonly List<Job> invokes = new List<Job>(), routines = new List<Job>();
        internal static double time;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double last = -1;
        static int frames;

        public const int ScreenWidth = 800, ScreenHeight = 480;

        /// <summary>The loaded scene's objects in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => objects.AsReadOnly();

        /// <summary>Runs one frame: Awake/OnEnable/Start of new components, Update, due invokes, coroutines.</summary>
        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = last < 0 ? 1 / 60f : (float)(now - last);
            last = now;
            time += Time.deltaTime;
            frames++;
            Input.NextFrame();
            while (fresh.Count > 0)
            {
                var batch = fresh.ToArray();
                fresh.Clear();
                foreach (var c in batch)
                {
                    if (c.destroyed) continue;
                    c.awake = true;
                    Send(c, "Awake");
                    if (On(c)) Send(c, "OnEnable");
                }
                foreach (var c in batch) Begin(c);
            }
            foreach (var c in all.ToArray())
            {
                if (!c.awake || !On(c)) continue;
                Begin(c);
                Send(c, "Update");
            }
            foreach (var j in invokes.ToArray())
            {
                if (time < j.due || !invokes.Contains(j)) continue;
                j.due += j.rate;
                Send(j.owner, j.method);
            }
            foreach (var j in routines.ToArray())
            {
                var w = j.routine.Current as WWW;
                if (j.owner.destroyed) routines.Remove(j);
                else if (j.frame < frames && (w == null || w.isDone)) Step(j);
            }
        }

        /// <summary>Calls OnApplicationQuit on every component, then unloads the scene.</summary>
        public static void Quit()
        {
            foreach (var c in all.ToArray()) Send(c, "OnApplicationQuit");
            Unload();
        }

        /// <summary>Disables and destroys the whole scene (OnDisable, then OnDestroy), so the next one starts clean.</summary>
        public static void Unload()
        {
            foreach (var c in all.ToArray().Where(c => c.awake && On(c) && !c.destroyed)) Send(c, "OnDisable");
            foreach (var c in all.ToArray().Where(c => c.awake && !c.destroyed)) Send(c, "OnDestroy");
            foreach (var o in objects) o.destroyed = true;
            foreach (var c in all) c.destroyed = true;
            objects.Clear();
            all.Clear();
            fresh.Clear();
            invokes.Clear();
            routines.Clear();
            EventSystem.current = null;
            Input.Reset();
            last = -1;
        }

        /// <summary>Sets an instance field by name, private ones and base types' included.</summary>
        public static void SetField(object target, string fieldName, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(fieldName, Fields | BindingFlags.DeclaredOnly);
                if (f == null) continue;
                f.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, fieldName);
        }

        static bool On(Component c) => !(c is Behaviour b) || b.enabled;

        static void Begin(Component c)
        {
            if (c.started || c.destroyed || !On(c)) return;
            c.started = true;
            Send(c, "Start");
        }

        /// <summary>Calls the most derived method of that name taking at most one parameter; errors are logged.</summary>
        internal static void Send(Component c, string name, object arg = null)
        {
            var key = (c.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m == null && t != null; t = t.BaseType)
                {
                    m = t.GetMethods(Fields | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length < 2);
                }
                methods[key] = m;
            }
            if (m == null) return;
            try
            {
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (Exception e)
            {
                Report(e, key.Item1.Name + "." + name);
            }
        }

        /// <summary>Advances a coroutine to its next yield, dropping it when it ends or throws.</summary>
        internal static void Step(Job j)
        {
            try
            {
                j.frame = frames;
                if (j.routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Report(e, j.owner.GetType().Name + " coroutine");
            }
            routines.Remove(j);
        }

        static void Report(Exception e, string where)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Debug.LogError(e.GetType().Name + ": " + e.Message + " (in " + where + ")");
        }
    }

    /// <summary>Writes log lines to standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    /// <summary>Frame timing.</summary>
    public static class Time
    {
        /// <summary>Real seconds since the previous frame.</summary>
        public static float deltaTime { get; internal set; }
    }

    /// <summary>An engine error.</summary>
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    /// <summary>Marks a private field as set by the scene.</summary>
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>Hides a field from the editor; no effect here.</summary>
    public sealed class HideInInspector : Attribute
    {
    }
}
