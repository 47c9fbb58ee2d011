// Stand-in for the UnityEngine engine API: objects, game objects, components and behaviours of the scene.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null, as in the engine.
    /// </summary>
    public class Object
    {
        string objName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objName; }
            set { objName = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed;
            bool bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public override bool Equals(object o)
        {
            return o is Object ob ? this == ob : ReferenceEquals(o, null) && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        /// <summary>
        /// Copies an object: a GameObject with its children and components,
        /// named "name(Clone)"; a Material, Texture2D or Mesh as a new asset.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original is GameObject go)
            {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                GameObject copy = go.CopyTree(null, map);
                copy.name = go.name + "(Clone)";
                foreach (Object o in map.Values)
                {
                    if (o is Component cc)
                    {
                        cc.RemapReferences(map);
                    }
                }
                copy.Awaken();
                return copy;
            }
            // A component is cloned on its own here, unlike Unity, which copies the component's
            // whole GameObject and returns the matching component of the copy.
            Object n = original.Clone();
            n.name = original.name + "(Clone)";
            return n;
        }

        /// <summary>A member-wise copy; assets with arrays override it to copy them.</summary>
        internal virtual Object Clone()
        {
            Object o = (Object)MemberwiseClone();
            o.destroyed = false;
            return o;
        }

        public static void Destroy(Object o)
        {
            // The object is destroyed at once in this stub, whereas Unity delays Destroy until the
            // end of the current frame.
            DestroyImmediate(o);
        }

        public static void DestroyImmediate(Object o)
        {
            if (o == null)
            {
                return;
            }
            if (o is GameObject g)
            {
                g.DestroyTree();
            }
            else if (o is Component c)
            {
                // Any component, including a Transform, is removed here, whereas Unity refuses to
                // destroy a Transform component.
                c.gameObject.components.Remove(c);
                Host.Remove(c);
                c.destroyed = true;
            }
            else
            {
                o.destroyed = true;
            }
        }
    }

    /// <summary>
    /// An object of the scene: a transform, components and children.
    /// </summary>
    public class GameObject : Object
    {
        /// <summary>Set by the resource loader: objects made meanwhile are assets, out of the scene.</summary>
        internal static bool CreatingAsset;
        internal bool asset;
        internal List<Component> components = new List<Component>();
        bool active = true;
        public int layer;
        public bool isStatic;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            asset = CreatingAsset;
            AddComponent<Transform>();
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only the flag is set, whereas Unity also calls OnEnable or OnDisable on the object's
            // behaviours.
            active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (!asset)
            {
                Host.Add(c, true);
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> list = new List<T>();
            CollectComponents(list, includeInactive);
            return list.ToArray();
        }

        void CollectComponents<T>(List<T> list, bool includeInactive) where T : Component
        {
            if (!includeInactive && !active)
            {
                return;
            }
            list.AddRange(GetComponents<T>());
            foreach (Transform ch in transform.children)
            {
                ch.gameObject.CollectComponents(list, includeInactive);
            }
        }

        public T[] GetComponents<T>() where T : Component
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        internal GameObject CopyTree(Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = (GameObject)MemberwiseClone();
            g.destroyed = false;
            g.asset = CreatingAsset;
            g.components = new List<Component>();
            map[this] = g;
            foreach (Component c in components)
            {
                Component n = (Component)c.Clone();
                n.gameObject = g;
                g.components.Add(n);
                map[c] = n;
            }
            Transform t = g.transform;
            t.children = new List<Transform>();
            t.parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(t);
            }
            foreach (Transform ch in transform.children)
            {
                ch.gameObject.CopyTree(t, map);
            }
            return g;
        }

        /// <summary>Registers a new copy's tree in the scene; Awake runs on each of its behaviours.</summary>
        internal void Awaken()
        {
            if (asset)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                Host.Add(c, true);
            }
            foreach (Transform ch in transform.children.ToArray())
            {
                ch.gameObject.Awaken();
            }
        }

        internal void DestroyTree()
        {
            Transform t = transform;
            foreach (Transform ch in t.children.ToArray())
            {
                ch.gameObject.DestroyTree();
            }
            if (t.parentTransform != null)
            {
                t.parentTransform.children.Remove(t);
            }
            foreach (Component c in components)
            {
                Host.Remove(c);
                c.destroyed = true;
            }
            destroyed = true;
        }
    }

    /// <summary>
    /// A part of a GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public Renderer renderer
        {
            get { return gameObject.renderer; }
        }

        public Collider collider
        {
            get { return gameObject.collider; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        /// <summary>Called when the component is added to its object.</summary>
        internal virtual void Attached()
        {
        }

        /// <summary>Points the copy's fields that named objects of the original tree at their copies.</summary>
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(this) is Object v && map.TryGetValue(v, out Object n))
                    {
                        f.SetValue(this, n);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A component that can be enabled or disabled.
    /// </summary>
    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>
    /// A script: the frame loop calls its Awake, Start, FixedUpdate and Update.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }
}
