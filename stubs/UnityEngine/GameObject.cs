// Stand-in for UnityEngine's GameObject (engine not available here): components, active state, tag/layer, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool isAsset;
        bool selfActive = true;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, typeof(Transform)) { }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, components) { }

        GameObject(string name, bool rect, params Type[] types)
        {
            this.name = name;
            isAsset = Resources.loadingAssets > 0;
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.owner = this;
            this.components.Add(transformComponent);
            if (!isAsset && !Cloner.building) EngineLoop.Register(this);
            foreach (Type t in types)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return selfActive; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                    if (!t.owner.selfActive) return false;
                return !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool before = activeInHierarchy;
            selfActive = value;
            if (before != activeInHierarchy) HierarchyActiveChanged(activeInHierarchy);
        }

        // Awake/OnEnable or OnDisable for this object and its children after the hierarchy's active state changed.
        internal void HierarchyActiveChanged(bool nowActive)
        {
            if (isAsset || Cloner.building) return;
            foreach (Behaviour b in components.OfType<Behaviour>().ToList())
                if (nowActive) b.Activate(); else b.Deactivate();
            foreach (Transform child in transformComponent.children.ToList())
                if (child.owner.selfActive) child.owner.HierarchyActiveChanged(nowActive);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) UseRectTransform();
                return transformComponent;
            }
            if (NeedsRectTransform(type)) UseRectTransform();
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && !Cloner.building) b.Activate();
            return c;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            c.OnAttached();
            if (c is MonoBehaviour mb && !isAsset && !Cloner.building) EngineLoop.Register(mb);
        }

        internal static bool NeedsRectTransform(Type type)
        {
            return typeof(UI.Graphic).IsAssignableFrom(type) || typeof(UI.Selectable).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type);
        }

        // Replaces a plain Transform by a RectTransform, keeping parent, children and sibling place.
        internal void UseRectTransform()
        {
            if (transformComponent is RectTransform) return;
            Transform old = transformComponent;
            RectTransform rt = new RectTransform { owner = this };
            rt.localPositionValue = old.localPositionValue;
            rt.localScale = old.localScale;
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform != null)
                old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (Transform child in rt.children) child.parentTransform = rt;
            components[components.IndexOf(old)] = rt;
            transformComponent = rt;
            old.destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !isAsset) return;
            if (!includeInactive && !selfActive) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transformComponent.children)
                child.owner.CollectInChildren(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            // This walk also checks inactive parents and inactive objects, whereas Unity's
            // GetComponentInParent without includeInactive only returns components on active
            // GameObjects.
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                T c = t.owner.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // The whole name is compared exactly in this stub, unlike Unity, which also accepts a
            // path with '/' separators that is matched against the hierarchy.
            return EngineLoop.gameObjects.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transformComponent.children.ToList()) child.owner.DestroyNow();
            foreach (Behaviour b in components.OfType<Behaviour>().ToList()) b.Deactivate();
            foreach (Component c in components.ToList())
            {
                if (c is MonoBehaviour mb && mb.awoken) EngineLoop.Send(mb, "OnDestroy");
                c.destroyed = true;
                if (c is MonoBehaviour m) EngineLoop.OnDestroyed(m);
                c.OnRemoved();
            }
            destroyed = true;
            Transform p = transformComponent.parentTransform;
            if (p != null) p.children.Remove(transformComponent);
            EngineLoop.gameObjects.Remove(this);
        }
    }
}
