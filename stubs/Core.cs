// Stand-in for Unity's engine core (objects, components, instantiation, the player loop).
// Not Unity: a plain version that lets the game's scripts run here; see ../shared/DESIGN.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal virtual bool dead => false;

        static bool Alive(Object o) => (object)o != null && !o.dead;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!Alive(a) && !Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only GameObjects are destroyed here, at the end of the frame; a component passed in is
        /// ignored, unlike Unity, which removes that component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go && !PlayerLoop.toDestroy.Contains(go)) PlayerLoop.toDestroy.Add(go);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = (copy as GameObject).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        // Copies the object and its children as a new active root; references inside the copy point at the copy.
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = Copy(source, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.rotation;
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (!(pair.Key is Component from) || from is Transform) continue;
                // Only public fields are copied here, and arrays, lists and other collections
                // apart from strings keep the new component's defaults. Unity also copies private
                // serialized fields and serialized arrays and lists.
                foreach (FieldInfo f in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (f.FieldType != typeof(string) && !typeof(Object).IsAssignableFrom(f.FieldType) && typeof(IEnumerable).IsAssignableFrom(f.FieldType)) continue;
                    object value = f.GetValue(from);
                    f.SetValue(pair.Value, value != null && map.TryGetValue(value, out object mapped) ? mapped : value);
                }
                if (pair.Value is Renderer r && r.material != null) r.material = new Material(r.material);
            }
            return copy as T;
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
            map[source] = copy;
            foreach (Component c in source.components.Skip(1)) map[c] = copy.Add((Component)Activator.CreateInstance(c.GetType()));
            if (source.transform is RectTransform rect) ((RectTransform)copy.UseRect()).sizeDelta = rect.sizeDelta;
            map[source.transform] = copy.transform;
            if (parent != null) copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Transform child in source.transform.children.ToArray()) Copy(child.gameObject, copy.transform, map);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool destroyed;
        internal override bool dead => destroyed;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Add(new Transform());
            PlayerLoop.roots.Add(this);
        }

        internal Component Add(Component c)
        {
            c.go = this;
            components.Add(c);
            return c;
        }

        // Swaps the Transform for a RectTransform, keeping its place in the hierarchy.
        internal Transform UseRect()
        {
            if (transform is RectTransform) return transform;
            Transform old = transform, rect = new RectTransform { go = this, parentTR = old.parentTR, children = old.children, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            if (old.parentTR != null) old.parentTR.children[old.parentTR.children.IndexOf(old)] = rect;
            foreach (Transform child in rect.children) child.parentTR = rect;
            components[0] = rect;
            return rect;
        }

        /// <summary>
        /// Only the flag changes here: OnEnable and OnDisable are never sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(typeof(T))) UseRect();
            return (T)Add(new T());
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));

        public static GameObject Find(string name) => PlayerLoop.ActiveObjects().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// An unknown tag just finds nothing here, unlike Unity, which throws for a tag not defined
        /// in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => PlayerLoop.ActiveObjects().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal override bool dead => go.destroyed;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine };
            PlayerLoop.coroutines.Add(c);
            PlayerLoop.Resume(c);
            return c;
        }

        public void StopCoroutine(Coroutine c) => PlayerLoop.coroutines.Remove(c);
        public void StopCoroutine(IEnumerator routine) => PlayerLoop.coroutines.RemoveAll(c => c.routine == routine);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// The limits are dropped here; Unity's attribute keeps them in its min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    public static class Time
    {
        internal static int frameCount;
        /// <summary>
        /// Each frame counts as exactly 0.02 s here, unlike Unity, where Time.time follows elapsed
        /// time.
        /// </summary>
        public static float time => frameCount * 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit()
        {
            PlayerPrefs.Save();
            quitting?.Invoke();
        }
    }

    // The engine's player loop: one call of Frame runs one frame of 0.02 s.
    public static class PlayerLoop
    {
        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<GameObject> toDestroy = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static IEnumerable<GameObject> ActiveObjects() => Walk(roots.ToArray());
        static IEnumerable<GameObject> Walk(IEnumerable<GameObject> objects) =>
            objects.Where(g => g.activeSelf && !g.destroyed).SelectMany(g => new[] { g }.Concat(Walk(g.transform.children.Select(c => c.gameObject).ToArray())));

        // Destroys every object at once and stops the network: an empty scene, as before loading one.
        public static void Clear()
        {
            Networking.NetworkManager.singleton?.Shutdown();
            foreach (GameObject g in roots.ToArray()) Remove(g);
            coroutines.Clear();
            toDestroy.Clear();
        }

        /// <summary>
        /// Awake and LateUpdate are never sent here, and FixedUpdate runs exactly once a frame,
        /// unlike Unity, where it can run zero or several times.
        /// </summary>
        public static void Frame(params KeyCode[] keys)
        {
            Input.Press(keys);
            Time.frameCount++;
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in Behaviours().Where(b => b.started)) Send(b, "FixedUpdate");
            Physics.Step();
            Networking.NetworkManager.singleton?.Poll();
            foreach (MonoBehaviour b in Behaviours().Where(b => b.started)) Send(b, "Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (coroutines.Contains(c) && c.owner.gameObject.activeInHierarchy && Time.time >= c.resumeAt - 0.0001f) Resume(c);
            foreach (GameObject g in toDestroy.ToArray()) Remove(g);
            toDestroy.Clear();
        }

        static List<MonoBehaviour> Behaviours() => ActiveObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        static void Remove(GameObject g)
        {
            foreach (GameObject child in g.Tree()) child.destroyed = true;
            roots.Remove(g);
            g.transform.parentTR?.children.Remove(g.transform);
            coroutines.RemoveAll(c => c.owner.dead);
        }

        internal static void Resume(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) coroutines.Remove(c);
                else c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : Time.time + 0.02f;
            }
            catch (Exception e)
            {
                coroutines.Remove(c);
                Console.Error.WriteLine(e);
            }
        }

        // Calls a message by name, private or public, as Unity does; an exception is logged and the frame goes on.
        internal static void Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
                messages[(type, message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null);
            try
            {
                method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }
}
