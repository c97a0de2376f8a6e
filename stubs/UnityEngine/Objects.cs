// Stands in for Unity's object model: UnityEngine.Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, coroutines. Scene objects live in one in-memory scene; the player loop (PlayerLoop.cs)
// calls their messages. A GameObject made by Resources.Load is a prefab: it is not in the scene and gets
// no messages until Instantiate copies it into the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// FindObjectOfType can return an object or component on an inactive GameObject here, unlike
    /// Unity, whose FindObjectOfType skips inactive objects.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int nextId = 1;
        int m_id = nextId++;
        string m_name = "";
        internal bool m_destroyed;
        internal bool m_dontDestroyOnLoad;

        public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_id; }
        public override string ToString() { return m_name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_destroyed); }
        public override int GetHashCode() { return m_id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>Removes the object at the end of the current frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t) { if (!ReferenceEquals(obj, null)) PlayerLoop.ScheduleDestroy(obj, t); }
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void DestroyImmediate(Object obj) { if (!ReferenceEquals(obj, null)) PlayerLoop.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
            else target.m_dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            if (go != null) return go.CloneHierarchy(null);
            Component c = original as Component;
            if (c != null)
            {
                GameObject copy = c.gameObject.CloneHierarchy(null);
                int index = c.gameObject.m_components.IndexOf(c);
                return copy.m_components[index];
            }
            Object clone = original.CloneObject();
            clone.name = original.name + "(Clone)";
            return clone;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object o = Instantiate(original);
            Transform t = o is GameObject ? ((GameObject)o).transform : o is Component ? ((Component)o).transform : null;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return o;
        }
        public static Object Instantiate(Object original, Transform parent)
        {
            Object o = Instantiate(original);
            Transform t = o is GameObject ? ((GameObject)o).transform : o is Component ? ((Component)o).transform : null;
            if (t != null) t.SetParent(parent, false);
            return o;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in SceneObjects.AllInScene())
            {
                if (typeof(T) == typeof(GameObject)) return go as T;
                foreach (Component c in go.m_components) if (c is T) return c as T;
            }
            return null;
        }

        /// <summary>Shallow copy with a fresh instance id; subclasses holding arrays copy them.</summary>
        internal virtual Object CloneObject()
        {
            Object o = (Object)MemberwiseClone();
            o.m_id = nextId++;
            o.m_dontDestroyOnLoad = false;
            return o;
        }
    }

    internal static class SceneObjects
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();

        internal static IEnumerable<GameObject> AllInScene()
        {
            foreach (GameObject root in roots.ToArray())
                foreach (GameObject go in root.SelfAndDescendants())
                    yield return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isPrefab;
        Transform m_transform;

        public GameObject() : this("New Game Object", false) { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            m_isPrefab = prefab;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (!prefab) SceneObjects.roots.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_transform; } }
        public int layer { get; set; }
        /// <summary>
        /// The setter accepts any string, unlike Unity, which throws when the tag is not defined in
        /// the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.parent) if (!t.gameObject.m_activeSelf) return false;
                return true;
            }
        }
        internal bool inScene { get { return !m_destroyed && !m_transform.root.gameObject.m_isPrefab; } }

        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (inScene && wasActive != activeInHierarchy)
                foreach (GameObject go in SelfAndDescendants())
                    if (go == this || go.activeInHierarchy == value)
                        foreach (Component c in go.m_components.ToArray())
                            if (c is MonoBehaviour)
                            {
                                if (value) PlayerLoop.OnBecameActive((MonoBehaviour)c);
                                else PlayerLoop.SendMessageTo(c, "OnDisable", null);
                            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return m_transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour && inScene && activeInHierarchy) PlayerLoop.OnBecameActive((MonoBehaviour)c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components) if (!c.m_destroyed && c is T) list.Add((T)(object)c);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (GameObject go in SelfAndDescendants())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components) if (!c.m_destroyed && c is T) return (T)(object)c;
            }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            foreach (GameObject go in SelfAndDescendants())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components) if (!c.m_destroyed && c is T) list.Add((T)(object)c);
            }
            return list.ToArray();
        }
        /// <summary>
        /// The parent walk does not check whether objects are active, unlike Unity, whose
        /// GetComponentInParent by default skips components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.parent)
                foreach (Component c in t.gameObject.m_components) if (!c.m_destroyed && c is T) return (T)(object)c;
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }
        /// <summary>
        /// A method name that no script has is silently ignored here, unlike Unity, whose default
        /// SendMessage logs a "has no receiver" error.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in m_components.ToArray()) PlayerLoop.SendMessageTo(c, methodName, value);
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in m_transform.m_children.ToArray())
                foreach (GameObject go in child.gameObject.SelfAndDescendants())
                    yield return go;
        }

        /// <summary>
        /// Finds an active GameObject by name, or by path: "/A/B" starts at a root object named A;
        /// "A/B" finds any active object named A that has a descendant path B.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.StartsWith("/"))
            {
                string path = name.Substring(1);
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in SceneObjects.roots.ToArray())
                {
                    if (root.m_destroyed || root.name != first || !root.m_activeSelf) continue;
                    if (slash < 0) return root;
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            int s = name.IndexOf('/');
            string head = s < 0 ? name : name.Substring(0, s);
            foreach (GameObject go in SceneObjects.AllInScene())
            {
                if (go.name != head || !go.activeInHierarchy) continue;
                if (s < 0) return go;
                Transform t = go.transform.Find(name.Substring(s + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined just gives null in this stub, unlike Unity, which throws for
        /// an undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in SceneObjects.AllInScene()) if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>Deep copy of this hierarchy with its components (memberwise clones whose references
        /// into the copied hierarchy are pointed at the copies). The copy is in the scene.</summary>
        internal GameObject CloneHierarchy(Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(map, parent);
            foreach (Object o in map.Values) RemapReferences(o, map);
            copy.name = name + "(Clone)";
            if (copy.inScene && copy.activeInHierarchy)
                foreach (GameObject go in copy.SelfAndDescendants())
                    if (go.activeInHierarchy)
                        foreach (Component c in go.m_components.ToArray())
                            if (c is MonoBehaviour) PlayerLoop.OnBecameActive((MonoBehaviour)c);
            return copy;
        }

        GameObject CopyTree(Dictionary<Object, Object> map, Transform parent)
        {
            GameObject go = new GameObject(name, parent != null);
            map[this] = go;
            go.m_activeSelf = m_activeSelf;
            go.layer = layer;
            go.tag = tag;
            go.isStatic = isStatic;
            Transform t = go.m_transform;
            t.m_localPosition = m_transform.m_localPosition;
            t.m_localRotation = m_transform.m_localRotation;
            t.m_localScale = m_transform.m_localScale;
            map[m_transform] = t;
            if (parent != null)
            {
                go.m_isPrefab = false;
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            foreach (Component c in m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                // Each component is a memberwise copy, so private and non-serialized fields keep
                // the original's values, unlike Unity's Instantiate, which copies only serialized
                // fields.
                Component cc = (Component)c.CloneObject();
                cc.m_gameObject = go;
                go.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in m_transform.m_children)
                child.gameObject.CopyTree(map, t);
            return go;
        }

        static void RemapReferences(Object o, Dictionary<Object, Object> map)
        {
            if (o is GameObject || o is Transform) return;
            for (Type type = o.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.Name == "m_gameObject") continue;
                    Object v = f.GetValue(o) as Object;
                    Object mapped;
                    if (!ReferenceEquals(v, null) && map.TryGetValue(v, out mapped)) f.SetValue(o, mapped);
                }
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject != null ? m_gameObject.transform : null; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
        public bool CompareTag(string t) { return m_gameObject.tag == t; }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName, null); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null && gameObject != null && gameObject.inScene && gameObject.activeInHierarchy)
                {
                    if (value) PlayerLoop.OnBecameActive(mb);
                    else PlayerLoop.SendMessageTo(mb, "OnDisable", null);
                }
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even when the owner is disabled or its GameObject is inactive,
            // unlike Unity, which refuses and logs an error for an inactive GameObject.
            Coroutine c = new Coroutine(routine, this);
            m_coroutines.Add(c);
            c.Step(Coroutine.Phase.Update);   // runs synchronously up to its first yield, as Unity does
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; m_coroutines.Remove(routine); } }
        public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines) c.done = true; m_coroutines.Clear(); }
        public static void print(object message) { Debug.Log(message); }

        internal override Object CloneObject()
        {
            MonoBehaviour m = (MonoBehaviour)base.CloneObject();
            m.m_awoken = m.m_started = false;
            m.m_coroutines = new List<Coroutine>();
            return m;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running IEnumerator: yields null (next frame's Update), WaitForEndOfFrame (after rendering
    /// this frame), WaitForSeconds, another Coroutine or IEnumerator (waits for it to finish).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase { Update, EndOfFrame }
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal bool done;
        object waitingOn;
        float resumeAt;
        Phase resumePhase = Phase.Update;
        int lastFrame = -1;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner) { stack.Push(routine); this.owner = owner; }

        internal void Step(Phase phase)
        {
            if (done) return;
            if (phase != resumePhase) return;
            if (phase == Phase.Update && lastFrame == Time.frameCount) return;
            if (Time.time < resumeAt) return;
            if (waitingOn is Coroutine && !((Coroutine)waitingOn).done) return;
            lastFrame = Time.frameCount;
            waitingOn = null;
            resumePhase = Phase.Update;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
                // WaitForFixedUpdate, AsyncOperation and any other yielded value resume on the
                // next frame's Update, just as null does, unlike Unity, where WaitForFixedUpdate
                // resumes after the physics step.
                if (y is WaitForEndOfFrame) resumePhase = Phase.EndOfFrame;
                else if (y is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)y).seconds;
                else if (y is Coroutine) waitingOn = y;
                return;
            }
            done = true;
        }
    }

    public class PropertyAttribute : Attribute { }
}
