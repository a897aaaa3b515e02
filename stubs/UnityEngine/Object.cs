// Stand-in for the Unity engine (UnityEngine.dll), written from the calls of the mod and of its start:
// objects, game objects, components and the transform hierarchy (no rotation). Not the engine itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every live object, assets included, registered when made.
        static readonly List<Object> all = new List<Object>();
        static int nextId;
        readonly int id = ++nextId;
        bool destroyed;
        string objectName = "";

        public Object() { all.Add(this); }

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return id; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static implicit operator bool(Object o) { return Alive(o); }
        public static bool operator ==(Object a, Object b) { return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return id; }

        /// <summary>
        /// Destroys at once, with children and components; Unity waits until the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj) { if (Alive(obj)) obj.Remove(); }

        internal virtual void Remove() { destroyed = true; all.Remove(this); }

        /// <summary>
        /// Does nothing here; Unity keeps the object when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Components of active game objects only.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return all.OfType<T>().Where(o => o is Component c && c.gameObject.activeInHierarchy).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        internal static T[] All<T>() { return all.OfType<T>().ToArray(); }

        // Calls a message such as Awake, Update or OnGUI when the object's class declares it.
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal void Send(string message)
        {
            MethodInfo m;
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out m))
            {
                for (var t = GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            m?.Invoke(this, null);
        }
    }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        /// <summary>Every live object of the type, assets and inactive objects included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Object.All<T>(); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>With typeof(RectTransform) among the components, the transform is a RectTransform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Other types in components are ignored here; Unity adds every listed component to the
            // new game object.
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable to the components.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Awake is sent even to an inactive game object here; Unity delays Awake until the
            // object is first active and also sends OnEnable, which is never sent here.
            c.Send("Awake");
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(components.OfType<T>());
            foreach (var child in transform.children) child.gameObject.Collect(list, includeInactive);
        }

        internal override void Remove()
        {
            base.Remove();
            foreach (var child in transform.children.ToArray()) child.gameObject.Remove();
            foreach (var c in components.ToArray()) c.Remove();
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>This game object's component, else the nearest parent's.</summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        internal override void Remove() { base.Remove(); gameObject.components.Remove(this); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here; setting it in Unity sends OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>Position and scale only: the stand-in has no rotation.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 lossyScale { get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); } }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
            set { localPosition = parent == null ? value : Divide(value - parent.position, parent.lossyScale); }
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            localScale = p == null ? scale : Divide(scale, p.lossyScale);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parent) if (t == p) return true;
            return false;
        }

        static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }
    }

    /// <summary>A rectangle of sizeDelta around its pivot (anchors are not modelled).</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Vector3 p = position, s = lossyScale;
            float w = sizeDelta.x * s.x, h = sizeDelta.y * s.y;
            float x0 = p.x - pivot.x * w, y0 = p.y - pivot.y * h;
            fourCornersArray[0] = new Vector3(x0, y0, p.z);
            fourCornersArray[1] = new Vector3(x0, y0 + h, p.z);
            fourCornersArray[2] = new Vector3(x0 + w, y0 + h, p.z);
            fourCornersArray[3] = new Vector3(x0 + w, y0, p.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class Camera : Behaviour { }

    public static class RectTransformUtility
    {
        /// <summary>The stand-in renders nothing: world units are screen pixels, whatever the camera.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return new Vector2(worldPoint.x, worldPoint.y); }
    }
}
