// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string ownName;
        internal bool destroyed;

        public virtual string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : ownName;
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else ownName = value; }
        }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? (bool)b && ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroys at once; Unity's Destroy waits until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Cast<Transform>().ToList())
                    DestroyImmediate(child.gameObject);
                foreach (Component c in go.components.ToList())
                    DestroyImmediate(c);
                go.transform.SetParent(null);
                PlayerLoop.objects.Remove(go);
            }
            else if (obj is Component c)
            {
                // Unity sends OnDisable first and OnDestroy to any behaviour whose object has been
                // active; here only started behaviours get OnDestroy, and none get OnDisable.
                if (c is Behaviour b && b.started)
                    PlayerLoop.Call(b, "OnDestroy");
                c.gameObject.components.Remove(c);
                PlayerLoop.StopAll(c);
            }
            obj.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            PlayerLoop.objects.Where(g => g.activeInHierarchy).SelectMany(g => g == null ? Enumerable.Empty<T>() : g.GetComponents<T>()).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>();
            GameObject copy = Clone(source, map);
            // Every instance field, private or not, keeps the original's value (mapped to copies);
            // Unity carries over only serialized fields and leaves the others at their defaults.
            foreach (Component c in map.Values.OfType<Component>().ToList())
                foreach (var f in c.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    f.SetValue(c, Copy(f.GetValue(c), map));
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent);
            foreach (GameObject go in map.Values.OfType<GameObject>())
                PlayerLoop.objects.Add(go);
            foreach (Behaviour b in map.Values.OfType<Behaviour>())
                if (b.gameObject.activeInHierarchy)
                    PlayerLoop.Awake(b);
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Instantiate(original, parent);
            Transform t = copy is GameObject g ? g.transform : (copy as Component).transform;
            t.SetPositionAndRotation(position, rotation);
            return copy;
        }

        // a field's value in the copy: an object of the copied hierarchy is its copy; the component's own [Serializable]
        // objects of the scripts (a row's Result) are copied in turn, with their fields
        private static object Copy(object value, Dictionary<object, object> map)
        {
            if (value != null && map.TryGetValue(value, out object mapped))
                return mapped;
            Type type = value?.GetType();
            // Lists and other values of system-assembly types keep the original reference, so the
            // copy shares them; Unity copies serialized lists.
            if (type == null || value is Object || type.Assembly == typeof(object).Assembly || !type.IsDefined(typeof(SerializableAttribute), false))
                return value;
            object copy = map[value] = typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(value, null);
            foreach (var f in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                f.SetValue(copy, Copy(f.GetValue(copy), map));
            return copy;
        }

        private static GameObject Clone(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false) { tag = source.tag, activeSelf = source.activeSelf };
            map[source] = copy;
            foreach (Component c in source.components)
            {
                var cc = (Component)c.MemberwiseClone();
                cc.gameObject = copy;
                if (cc is Behaviour b)
                    b.started = b.awoken = false;
                if (c is Transform t)
                {
                    var ct = (Transform)cc;
                    ct.children = new List<Transform>();
                    ct.parent = null;
                    copy.transform = ct;
                }
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform)
                Clone(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components)
                if (type == typeof(RectTransform))
                {
                    this.components.Remove(transform);
                    transform = AddComponent<RectTransform>();
                }
                else
                    AddComponent(type);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            if (inScene)
            {
                transform = new Transform();
                transform.gameObject = this;
                this.components.Add(transform);
                PlayerLoop.objects.Add(this);
            }
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            foreach (Behaviour b in GetComponentsInChildren<Behaviour>(true))
                if (b.gameObject.activeInHierarchy == value)
                    PlayerLoop.Enable(b, value);
        }

        /// <summary>
        /// Only a MeshFilter with an empty mesh and a MeshRenderer; Unity's primitive also gets a
        /// cube mesh and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy && PlayerLoop.objects.Contains(this))
                PlayerLoop.Awake(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return new T[0];
            return GetComponents<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }
    }

    public enum PrimitiveType { Cube }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        internal bool awoken, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy)
                    PlayerLoop.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.InvokeRepeating(this, methodName, time, repeatRate);

        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        internal Transform parent_;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parent_; set => SetParent(value); }
        public int childCount => children.Count;

        public Vector3 position
        {
            // Parent scale is ignored here, unlike Unity, where each parent's localScale scales
            // the child's offset.
            get => parent_ == null ? localPosition : parent_.position + parent_.rotation * localPosition;
            set => localPosition = parent_ == null ? value : Inverse(parent_.rotation) * (value - parent_.position);
        }

        public Quaternion rotation
        {
            get => parent_ == null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ == null ? value : Inverse(parent_.rotation) * value;
        }

        private static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Local position and rotation are kept, so the world pose moves with the new parent;
        /// Unity's SetParent keeps the world pose by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent_?.children.Remove(this);
            parent_ = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Root objects report 0 and SetSiblingIndex leaves them where they are, whereas Unity
        /// orders them among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() => parent_ == null ? 0 : parent_.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parent_ == null)
                return;
            parent_.children.Remove(this);
            parent_.children.Insert(Math.Min(index, parent_.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        /// <summary>
        /// Stored independently; in Unity these four are derived from one another.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }

        /// <summary>
        /// Writes size straight into sizeDelta; Unity subtracts the parent's size times the anchor
        /// span, so the two agree only when anchorMin equals anchorMax on that axis.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }
}
