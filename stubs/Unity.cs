// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro): a plain tree of objects and
// components with the members that the plug-in, the example and the tests call. It draws nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a null reference counts as false in this stub, while Unity also gives false for an
        /// object that was destroyed.
        /// </summary>
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null); }

        // Copies the whole tree with its components under parent, as its last child. The local
        // layout is copied as it is, so worldPositionStays changes nothing here.
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            // The copy keeps the original's name in this stub, while Unity appends "(Clone)" to
            // the name of the new object.
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent);
            copy.Wake();
            return copy;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        // A RectTransform among the components takes the place of the Transform, as on UI objects.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) Add(type);
            }
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component { return (T)Add(typeof(T)); }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            active = value;
            Wake();
        }

        // As the engine does, a component wakes when it is added to an active object, or when its
        // object first becomes active.
        private Component Add(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) c.Wake();
            return c;
        }

        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray()) c.Wake();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Wake();
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name);
            copy.active = active;
            copy.components.Clear();
            foreach (Component c in components) copy.components.Add(c.CopyTo(copy));
            copy.transform = copy.GetComponent<Transform>();
            foreach (Transform child in transform.children) child.gameObject.Copy().transform.SetParent(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        private bool awake;

        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        // Runs the component's own Awake once, public or not, as the engine does.
        internal void Wake()
        {
            if (awake) return;
            awake = true;
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                m.Invoke(this, null);
                return;
            }
        }

        internal virtual Component CopyTo(GameObject owner)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            c.awake = false;
            return c;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        /// <summary>
        /// The local position is kept as it is, while Unity's one-argument SetParent keeps the
        /// world position and changes the local one to match.
        /// </summary>
        public void SetParent(Transform parent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = parent;
            if (parent != null) parent.children.Add(this);
        }

        public Transform GetChild(int index) { return children[index]; }

        public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

        // True also when parent is this transform itself.
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (t == parent) return true;
            }
            return false;
        }

        // The copy starts on its own, with no parent and no children.
        internal override Component CopyTo(GameObject owner)
        {
            Transform t = (Transform)base.CopyTo(owner);
            t.parentTransform = null;
            t.children = new List<Transform>();
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }

        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }

        /// <summary>
        /// Exact comparison in this stub, while Unity's == counts two vectors as equal when they
        /// are closer than 1e-5.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }

        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        public override bool Equals(object other) { return other is Vector2 && (Vector2)other == this; }

        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode(); }

        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public class Sprite : Object
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}
