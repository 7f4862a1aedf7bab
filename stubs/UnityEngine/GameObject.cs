// Stand-in for Unity's GameObject: components, activation, messages by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        // The root of a prefab registered in Resources (out of the scene).
        internal bool asset;
        bool active = true;
        Transform ownTransform;
        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(ownTransform = new Transform());
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform { get { return ownTransform; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return Active(false); } }

        internal bool Active(bool evenInAsset)
        {
            Transform p = ownTransform.parent;
            return active && !dying && (p == null ? evenInAsset || !asset : p.gameObject.Active(evenInAsset));
        }

        internal bool InAsset { get { return ownTransform.parent == null ? asset : ownTransform.parent.gameObject.InAsset; } }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            SyncTree();
        }

        // Sends Awake/OnEnable/OnDisable where the activation of this hierarchy changed them.
        internal void SyncTree()
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour)
                    ((MonoBehaviour)c).Sync();
            foreach (Transform child in ownTransform.children.ToArray())
                child.gameObject.SyncTree();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            // Only the first type named in each RequireComponent is added here, while Unity also
            // adds the second and third types of the attribute.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null)
                    AddComponent(r.m_Type0);
            Component c = (Component)Activator.CreateInstance(type);
            Attach(c);
            Fill(c, 0);
            if (c is MonoBehaviour)
                ((MonoBehaviour)c).Sync();
            return c;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            live.Add(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T)
                    return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            if (includeInactive || Active(true))
                Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            found.AddRange(components.OfType<T>());
            foreach (Transform child in ownTransform.children)
                if (includeInactive || child.gameObject.active)
                    child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = ownTransform; t != null; t = t.parent)
                if (t.gameObject.Active(true) && t.gameObject.GetComponent<T>() != null)
                    return t.gameObject.GetComponent<T>();
            return default(T);
        }

        // Calls the method on every MonoBehaviour of an active object (disabled ones too), with value when it takes one.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (Component c in components.ToArray())
                    if (c is MonoBehaviour && ((MonoBehaviour)c).Send(methodName, value))
                        received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                EngineLoop.Fail(new MissingMethodException("SendMessage " + methodName + " has no receiver!"));
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        // An active root of the scene of that name (the first one), or null. (Unity's also takes paths.)
        public static GameObject Find(string name)
        {
            // Only root objects are matched here, while Unity's Find with a plain name also
            // returns active child objects at any depth of the hierarchy.
            foreach (Component c in live)
                if (c is Transform && c.transform.parent == null && c.name == name && c.gameObject.activeInHierarchy)
                    return c.gameObject;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // Every type but Sphere gets a BoxCollider and no MeshFilter is added here, while
            // Unity adds a MeshFilter and gives capsules and cylinders a CapsuleCollider and
            // planes and quads a MeshCollider.
            if (type == PrimitiveType.Sphere)
                go.AddComponent<SphereCollider>();
            else
                go.AddComponent<BoxCollider>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        // The new hierarchy for Instantiate: objects and blank components, not yet awake.
        internal GameObject CopyTree(Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(name);
            g.active = active;
            g.layer = layer;
            g.hideFlags = hideFlags;
            Transform t = g.ownTransform;
            t.localPosition = ownTransform.localPosition;
            t.localRotation = ownTransform.localRotation;
            t.localScale = ownTransform.localScale;
            t.Link(parent);
            map[this] = g;
            map[ownTransform] = t;
            foreach (Component c in components)
                if (!(c is Transform))
                {
                    Component n = (Component)Activator.CreateInstance(c.GetType());
                    g.Attach(n);
                    map[c] = n;
                }
            foreach (Transform child in ownTransform.children)
                child.gameObject.CopyTree(t, map);
            return g;
        }

        // OnDisable, then OnDestroy through the whole hierarchy, then it is gone.
        internal override void Kill()
        {
            List<GameObject> tree = Tree();
            List<MonoBehaviour> awake = new List<MonoBehaviour>();
            foreach (GameObject g in tree)
            {
                g.dying = true;
                foreach (Component c in g.components)
                    if (!c.dying)
                    {
                        c.dying = true;
                        if (c is MonoBehaviour && ((MonoBehaviour)c).awoken)
                            awake.Add((MonoBehaviour)c);
                    }
            }
            SyncTree();
            foreach (MonoBehaviour b in awake)
                b.Send("OnDestroy", null);
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                foreach (Component c in g.components)
                    c.destroyed = true;
            }
            ownTransform.Link(null);
        }

        List<GameObject> Tree()
        {
            List<GameObject> all = new List<GameObject> { this };
            for (int i = 0; i < all.Count; i++)
                foreach (Transform child in all[i].ownTransform.children)
                    all.Add(child.gameObject);
            return all;
        }
    }
}
