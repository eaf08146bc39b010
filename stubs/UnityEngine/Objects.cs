// Stand-in for UnityEngine written for this project: Object, GameObject, Component, behaviours,
// ScriptableObject, inspector attributes. Destroy is immediate; a destroyed object equals null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object
    {
        internal bool dead;
        internal string nm = "";
        public string name { get => this is Component c ? c.go.nm : nm; set { if (this is Component c) c.go.nm = value; else nm = value; } }
        public HideFlags hideFlags { get; set; }

        static bool Dead(Object o) => (object)o == null || o.dead;
        public static implicit operator bool(Object exists) => !Dead(exists);
        public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static Object Instantiate(Object original) => Clone(original, null, true);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);

        internal virtual Object Dup() => (Object)MemberwiseClone();

        static Object Clone(Object o, Transform parent, bool world)
        {
            if (Dead(o)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (o is Component c) return ((GameObject)Clone(c.go, parent, world)).comps[c.go.comps.IndexOf(c)];
            if (!(o is GameObject g)) { var d = o.Dup(); d.nm = o.nm + "(Clone)"; return d; }
            var map = new Dictionary<object, object>();
            var r = Copy(g, map);
            foreach (var kv in map) if (kv.Key is Component k) CopyFields(k, (Component)kv.Value, map);
            r.nm = g.nm + "(Clone)";
            var t = r.tr; t.p = null;
            if (world) { t.lp = g.tr.position; t.lr = g.tr.rotation; t.ls = g.tr.lossyScale; }
            t.SetParent(parent, world);
            r.Wake();
            return r;
        }

        static GameObject Copy(GameObject g, Dictionary<object, object> map)
        {
            var n = new GameObject(g.nm) { layer = g.layer, active = g.active, hideFlags = g.hideFlags };
            if (g.tr is RectTransform) n.UseRect();
            map[g] = n; map[g.tr] = n.tr;
            foreach (var c in g.comps.Skip(1))
            {
                var k = (Component)Activator.CreateInstance(c.GetType(), true);
                k.go = n; n.comps.Add(k); map[c] = k;
            }
            foreach (var ch in g.tr.ch) Copy(ch.go, map);
            return n;
        }

        // Fields below Component, like Unity's serialization: object references inside the copied tree
        // are remapped, lists and arrays copied; events and [NonSerialized] fields are not copied.
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : o;
            if (v is Array a && a.Rank == 1)
            {
                var r = (Array)a.Clone();
                for (int i = 0; i < r.Length; i++) r.SetValue(Remap(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) r.Add(Remap(x, map));
                return r;
            }
            return v;
        }

        /// <summary>
        /// The object is removed at once and the delay t is ignored, unlike Unity, which destroys
        /// at the end of the current frame, or after t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (Dead(obj)) return;
            if (obj is GameObject g) { g.tr.p?.ch.Remove(g.tr); g.tr.p = null; Kill(g); }
            else if (obj is Component c) { if (c is Transform) return; c.go.comps.Remove(c); c.dead = true; }
            else obj.dead = true;
        }

        static void Kill(GameObject g)
        {
            g.dead = true;
            GameObject.all.Remove(g);
            foreach (var c in g.comps) c.dead = true;
            foreach (var ch in g.tr.ch) Kill(ch.go);
        }

        public static Object[] FindObjectsOfType(Type type) => Found(type).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => Found(typeof(T)).Cast<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => (T)Found(typeof(T)).FirstOrDefault();
        static IEnumerable<Object> Found(Type t) => GameObject.Scene().SelectMany(g => g.comps.Prepend<Object>(g)).Where(t.IsInstanceOfType);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool active = true, asset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { nm = name; comps.Add(tr = new Transform { go = this }); all.Add(this); }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (tr.p == null || tr.p.go.activeInHierarchy);
        /// <summary>
        /// Only Awake is sent here, when the object first becomes active in the scene; Unity also
        /// sends OnEnable on activation and OnDisable on deactivation.
        /// </summary>
        public void SetActive(bool value) { active = value; if (value) Wake(); }

        // Scene objects: alive, active in the hierarchy and not (under) a Resources asset.
        internal bool InScene => !dead && activeInHierarchy && !tr.root.go.asset;
        internal static IEnumerable<GameObject> Scene() => all.ToArray().Where(g => g.InScene);
        internal void Wake() { foreach (var b in GetComponentsInChildren<MonoBehaviour>()) b.Wake(); }

        internal void UseRect()
        {
            if (tr is RectTransform) return;
            var o = tr;
            var r = new RectTransform { go = this, lp = o.lp, lr = o.lr, ls = o.ls, p = o.p, ch = o.ch };
            if (o.p != null) o.p.ch[o.p.ch.IndexOf(o)] = r;
            foreach (var c in o.ch) c.p = r;
            comps[0] = tr = r; o.dead = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this; comps.Add(c); c.Init();
            (c as MonoBehaviour)?.Wake();
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(includeInactive).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).OfType<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(Tree(includeInactive).OfType<T>()); }
        IEnumerable<Component> Tree(bool inactive) =>
            !inactive && !activeInHierarchy ? Enumerable.Empty<Component>() : comps.Concat(tr.ch.ToArray().SelectMany(c => c.go.Tree(inactive)));

        // A name with '/' is a path: from a root when it starts with '/', else ending the object's path.
        public static GameObject Find(string name) => Scene().FirstOrDefault(g => !name.Contains('/') ? g.nm == name
            : name[0] == '/' ? "/" + g.Path() == name : ("/" + g.Path()).EndsWith("/" + name));
        string Path() => tr.p == null ? nm : tr.p.go.Path() + "/" + nm;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Any shape but the cube throws in this stub, unlike Unity, which builds every
            // PrimitiveType.
            if (type != PrimitiveType.Cube) throw new NotSupportedException("Only cubes: " + type);
            var g = new GameObject("Cube");
            g.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube();
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material();
            g.AddComponent<BoxCollider>();
            return g;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal virtual void Init() { }
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this only stores the flag; Unity sends OnEnable or OnDisable to a MonoBehaviour
        /// when it changes.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { internal Coroutine() { } }
    public class AsyncOperation : YieldInstruction { public bool isDone { get; protected internal set; } = true; }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Runs the coroutine through at once, nested enumerators included (the stand-in's operations complete at once).
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            try { Run(routine); } catch (Exception e) { Debug.LogException(e); }
            return new Coroutine();
        }
        static void Run(IEnumerator e) { while (e.MoveNext()) if (e.Current is IEnumerator n) Run(n); }

        internal void Wake() { if (!awoken && go.InScene) { awoken = true; Send("Awake"); } }

        // Calls a message method (private ones of base classes too), logging its exception as Unity does.
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            if (m == null) return;
            try { if (m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator e) StartCoroutine(e); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// The instance is only constructed, so no Awake or OnEnable is sent, unlike Unity, which
        /// calls both on creation.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class PropertyAttribute : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public class HideInInspector : Attribute { }
    public class SerializeField : Attribute { }
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
