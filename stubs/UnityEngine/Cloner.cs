// Stand-in for UnityEngine's Instantiate (engine not available here): copies a hierarchy with its components' fields, remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        // True while a clone is being built: no registration or messages until it is complete.
        internal static bool building;

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is GameObject || original is Component)
            {
                GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var created = new List<GameObject>();
                GameObject root;
                building = true;
                try
                {
                    root = CloneObject(source, map, created);
                    foreach (var kv in new List<KeyValuePair<object, object>>(map))
                        if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
                        else if (kv.Key is RectTransform rt) CopyFields(rt, kv.Value, map);
                }
                finally
                {
                    building = false;
                }
                root.name = source.name + "(Clone)";
                Transform t = root.transform;
                if (parent != null)
                {
                    t.parentTransform = parent;
                    parent.children.Add(t);
                }
                if (parent == null || worldPositionStays) t.position = source.transform.position;
                foreach (GameObject g in created)
                {
                    EngineLoop.Register(g);
                    foreach (Component c in g.components)
                        if (c is MonoBehaviour mb) EngineLoop.Register(mb);
                }
                if (root.activeInHierarchy) root.HierarchyActiveChanged(true);
                return (T)map[original];
            }
            Object copy = original.CopyAsset();
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        static GameObject CloneObject(GameObject src, Dictionary<object, object> map, List<GameObject> created)
        {
            Type[] rect = src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            GameObject go = new GameObject(src.name, rect) { tag = src.tag, layer = src.layer };
            go.isAsset = false;
            if (!src.activeSelf) go.SetActive(false);
            created.Add(go);
            map[src] = go;
            map[src.transform] = go.transform;
            // Only local position and scale are carried over to the copy here, while Unity's copy
            // also keeps the original's rotation.
            go.transform.localPositionValue = src.transform.localPositionValue;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).isEnabled = b.isEnabled;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject childCopy = CloneObject(child.gameObject, map, created);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        static bool IsEngineBookkeeping(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        // Copies the instance fields of the component's class chain (down to MonoBehaviour), like a serialized copy.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && !IsEngineBookkeeping(t) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // This stub copies every non-readonly instance field, private ones included,
                    // whereas Unity copies only fields it serializes (public or marked
                    // SerializeField), so private unserialized fields in a Unity clone keep their
                    // initial values. UnityEvent fields are skipped here, so the copy keeps
                    // whatever instance its constructor made, while Unity also copies an event's
                    // serialized listeners.
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Type || v is Delegate) return v;
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a && a.Rank == 1)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null && (v is IList || v is IDictionary))
            {
                object n = Activator.CreateInstance(t);
                map[v] = n;
                if (v is IDictionary d)
                    foreach (DictionaryEntry e in d) ((IDictionary)n)[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                else
                    foreach (object e in (IList)v) ((IList)n).Add(CopyValue(e, map));
                return n;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
            {
                object n = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = n;
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(n, CopyValue(f.GetValue(v), map));
                return n;
            }
            return v;
        }
    }
}
