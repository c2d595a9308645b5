// Stand-in for the Unity engine: GameObject (components, activity, destruction).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool assetRoot; // prefab assets (and clones under construction) get no lifecycle
        bool dying;

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false, false) { }

        public GameObject(string name, params Type[] components) : this(name, false, components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset, bool rect)
        {
            this.name = name;
            assetRoot = asset;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (!asset) EngineHost.sceneObjects.Add(this);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && !dying && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool isAsset => assetRoot || (transform.parent != null && transform.parent.gameObject.isAsset);

        public void SetActive(bool value)
        {
            // A destroyed object is skipped silently here, unlike Unity, which throws a
            // MissingReferenceException when SetActive is called on it.
            if (_activeSelf == value || destroyed) return;
            _activeSelf = value;
            Refresh();
        }

        /// <summary>Brings every behaviour in this hierarchy in line with its activity (Awake/OnEnable/OnDisable).</summary>
        internal void Refresh()
        {
            if (destroyed) return;
            foreach (var c in components.ToArray()) (c as MonoBehaviour)?.Refresh();
            foreach (var child in transform.children.ToArray()) child.gameObject.Refresh();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) ReplaceTransform();
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = AddComponentRaw(type);
            (c as MonoBehaviour)?.Refresh();
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            c.OnAttached();
            return c;
        }

        void ReplaceTransform()
        {
            var old = transform;
            var rt = new RectTransform { gameObject = this };
            rt.CopyFrom(old);
            rt._parent = old._parent;
            if (old._parent != null) old._parent.children[old._parent.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var child in rt.children) child._parent = rt;
            old.children.Clear();
            old.destroyed = true;
            components[0] = transform = rt;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type);
            if (c != null) return c;
            foreach (var child in transform.children)
            {
                c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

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

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent(typeof(T)) is T found) return found;
            return default;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.dying = true;
                mb.Refresh();
                if (mb.awoken) Lifecycle.Call(mb, "OnDestroy");
            }
            components.Remove(c);
            c.destroyed = true;
            c.OnDetached();
        }

        internal void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            Refresh(); // OnDisable through the hierarchy, coroutines stopped
            DestroyTree();
            transform.Attach(null);
        }

        void DestroyTree()
        {
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Lifecycle.Call(mb, "OnDestroy");
                c.destroyed = true;
                c.OnDetached();
            }
            destroyed = true;
            EngineHost.sceneObjects.Remove(this);
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
        }
    }
}
