// Stand-in for the engine's GameObject: a named node holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool isAsset;          // a prefab root made by the host: never live, gets no messages
        internal bool keepOnLoad;       // DontDestroyOnLoad
        internal bool destroying;
        internal bool blank;            // a placeholder made by Engine.AutoWire: it carries what it is asked for
        internal string sceneName;
        internal Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, false) { }

        internal GameObject(string name, bool asset, bool rect)
        {
            m_Name = name;
            isAsset = asset;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            components.Add(m_Transform);
            Engine.Register(this);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf)
                        return false;
                return true;
            }
        }

        /// <summary>Active in hierarchy, alive, and not part of a prefab: what receives messages.</summary>
        internal bool IsLive
        {
            get
            {
                Transform t = m_Transform;
                while (true)
                {
                    GameObject g = t.m_GameObject;
                    if (!g.m_ActiveSelf || g.destroyed || g.destroying)
                        return false;
                    if (t.m_Parent == null)
                        return !g.isAsset;
                    t = t.m_Parent;
                }
            }
        }

        internal GameObject Root
        {
            get
            {
                Transform t = m_Transform;
                while (t.m_Parent != null)
                    t = t.m_Parent;
                return t.m_GameObject;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            m_ActiveSelf = value;
            Engine.Refresh(this, true);
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed)
                    return t;
            if (blank && typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract)
                return (T)(object)Engine.AddPart(this, typeof(T));
            return default;
        }

        /// <summary>First T on this object or its children, depth first, on active objects only; a blank takes the part only when none holds one.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default;
            T[] held = GetComponentsInChildren<T>();
            return held.Length > 0 ? held[0] : GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        /// <summary>Every T on this object and its children, depth first, on active objects only.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            Collect(list);
            return list.ToArray();
        }

        void Collect<T>(List<T> list)
        {
            if (!activeInHierarchy)
                return;
            foreach (Component c in components)
                if (c is T t && !c.destroyed)
                    list.Add(t);
            foreach (Transform child in m_Transform.children)
                child.m_GameObject.Collect(list);
        }

        /// <summary>The first live active object with this name ("a/b" walks down from a root named a).</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/');
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (go.m_Name != path[0] || (path.Length > 1 && go.m_Transform.m_Parent != null))
                    continue;
                Transform t = go.m_Transform;
                for (int i = 1; i < path.Length && t != null; i++)
                    t = t.Find(path[i]);
                if (t != null && t.m_GameObject.IsLive)
                    return t.m_GameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in Engine.LiveObjects())
                if (go.tag == tag)
                    return go;
            return null;
        }
    }
}
