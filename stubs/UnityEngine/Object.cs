// Stand-in for UnityEngine's Object, Component and Behaviour (engine not available here): identity, destroyed-is-null, Destroy, Instantiate.

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && c.gameObject is GameObject g ? g.name : objectName; }
            set { if (this is Component c && c.gameObject is GameObject g) g.name = value; else objectName = value; }
        }

        public int GetInstanceID() { return instanceId; }

        // Copy of an asset-like object (no GameObject) with its own identity.
        internal Object CopyAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            return copy;
        }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            if (IsNull(x) || IsNull(y)) return IsNull(x) && IsNull(y);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

        public override int GetHashCode() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>
        /// This destroys the object at once. Unity defers destruction to the end of the current
        /// frame and logs an error for a Transform, which this stub skips silently.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c && !(c is Transform)) c.DestroyComponent();
            else if (!(obj is Component)) obj.destroyed = true;
        }

        public static void Destroy(Object obj, float t)
        {
            if (t <= 0f) Destroy(obj);
            else EngineLoop.ScheduleDestroy(obj, Time.timeAsDouble + t);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Cloner.Clone(original, null, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return Cloner.Clone(original, parent, worldPositionStays);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner?.transform; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        // Called once the component sits in its GameObject's list.
        internal virtual void OnAttached() { }

        internal virtual void DestroyComponent()
        {
            if (destroyed) return;
            if (this is Behaviour b) b.Deactivate();
            if (this is MonoBehaviour m && m.awoken) EngineLoop.Send(m, "OnDestroy");
            destroyed = true;
            if (this is MonoBehaviour mb) EngineLoop.OnDestroyed(mb);
            owner.components.Remove(this);
            OnRemoved();
        }

        internal virtual void OnRemoved() { }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        internal bool awoken;
        internal bool enabledNotified;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (value) Activate(); else Deactivate();
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && awoken && !destroyed && owner != null && owner.activeInHierarchy; } }

        // Awake once the object is live and active; OnEnable when it also is enabled.
        internal void Activate()
        {
            if (destroyed || owner == null || owner.isAsset || !owner.activeInHierarchy) return;
            if (!awoken)
            {
                awoken = true;
                EngineLoop.Send(this, "Awake");
                if (destroyed || !owner.activeInHierarchy) return;
            }
            if (isEnabled && !enabledNotified)
            {
                enabledNotified = true;
                EngineLoop.Send(this, "OnEnable");
            }
        }

        internal void Deactivate()
        {
            if (!enabledNotified) return;
            enabledNotified = false;
            if (this is MonoBehaviour mb && !owner.activeInHierarchy) EngineLoop.StopCoroutines(mb);
            EngineLoop.Send(this, "OnDisable");
        }
    }
}
