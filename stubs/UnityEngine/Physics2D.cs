// Stand-in for UnityEngine's 2D physics (engine not available here): axis-aligned box triggers, OverlapPoint, layer names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal virtual Vector2 Size { get { return Vector2.zero; } }

        internal override void OnAttached() { if (!owner.isAsset) Physics2D.colliders.Add(this); }
        internal override void OnRemoved() { Physics2D.colliders.Remove(this); }

        internal bool Live { get { return !destroyed && enabled && owner != null && !owner.isAsset && owner.activeInHierarchy; } }

        /// <summary>
        /// The box ignores transform scale and rotation. In Unity a BoxCollider2D scales and
        /// rotates with its Transform.
        /// </summary>
        internal void Box(out Vector2 min, out Vector2 max)
        {
            Vector2 c = (Vector2)transform.position + offset;
            Vector2 half = new Vector2(Math.Abs(Size.x) / 2f, Math.Abs(Size.y) / 2f);
            min = c - half;
            max = c + half;
        }

        public bool OverlapPoint(Vector2 point)
        {
            Box(out Vector2 min, out Vector2 max);
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 Size { get { return size; } }
    }

    public static class Physics2D
    {
        const float Epsilon = 1e-4f;
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        static List<(Collider2D, Collider2D)> touching = new List<(Collider2D, Collider2D)>();

        // Trigger messages for this frame: Enter on new overlaps, Stay on kept ones, Exit on ended ones.
        // Boxes overlap strictly (touching edges do not); pairs are swept along x and kept in registration order.
        internal static void Simulate()
        {
            var live = new List<(Collider2D c, int index, Vector2 min, Vector2 max)>();
            for (int i = 0; i < colliders.Count; i++)
                if (colliders[i].Live)
                {
                    colliders[i].Box(out Vector2 min, out Vector2 max);
                    live.Add((colliders[i], i, min, max));
                }
            live.Sort((p, q) => p.min.x.CompareTo(q.min.x));
            var found = new List<(int, int, Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count && live[j].min.x < live[i].max.x - Epsilon; j++)
                {
                    var a = live[i];
                    var b = live[j];
                    if (a.index > b.index) (a, b) = (b, a);
                    // No Rigidbody2D is needed for a trigger pair here. Unity sends trigger
                    // messages only when one of the two has one.
                    if ((a.c.isTrigger || b.c.isTrigger) && !ReferenceEquals(a.c.owner, b.c.owner)
                        && a.min.y < b.max.y - Epsilon && b.min.y < a.max.y - Epsilon && b.min.x < a.max.x - Epsilon && a.min.x < b.max.x - Epsilon)
                        found.Add((a.index, b.index, a.c, b.c));
                }
            found.Sort((p, q) => p.Item1 != q.Item1 ? p.Item1.CompareTo(q.Item1) : p.Item2.CompareTo(q.Item2));
            var now = found.Select(f => (f.Item3, f.Item4)).ToList();
            var before = touching;
            touching = now;
            var nowSet = new HashSet<(Collider2D, Collider2D)>(now);
            var beforeSet = new HashSet<(Collider2D, Collider2D)>(before);
            foreach (var pair in before)
                if (!nowSet.Contains(pair)) Notify(pair, "OnTriggerExit2D");
            foreach (var pair in now)
            {
                if (!pair.Item1.Live || !pair.Item2.Live) continue;
                Notify(pair, beforeSet.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            }
        }

        static void Notify((Collider2D a, Collider2D b) pair, string message)
        {
            SendAll(pair.a.owner, message, pair.b);
            SendAll(pair.b.owner, message, pair.a);
        }

        static void SendAll(GameObject go, string message, Collider2D other)
        {
            if (go.destroyed) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (!mb.destroyed) EngineLoop.Send(mb, message, other);
        }

        internal static void Clear()
        {
            colliders.Clear();
            touching.Clear();
        }

        /// <summary>
        /// A mask of -1 includes the Ignore Raycast layer. Unity's default mask,
        /// Physics2D.DefaultRaycastLayers, leaves it out.
        /// </summary>
        public static Collider2D OverlapPoint(Vector2 point) { return OverlapPoint(point, -1); }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            return colliders.FirstOrDefault(c => c.Live && (layerMask & (1 << c.owner.layer)) != 0 && c.OverlapPoint(point));
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = -1)
        {
            return colliders.Where(c => c.Live && (layerMask & (1 << c.owner.layer)) != 0 && c.OverlapPoint(point)).ToArray();
        }
    }

    public struct LayerMask
    {
        static string[] names;

        // Layer names from ProjectSettings/TagManager.json ({"layers": [32 names]}); only "Default" without it.
        static string[] Names
        {
            get
            {
                if (names == null)
                {
                    string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.json");
                    names = File.Exists(path) ? JObject.Parse(File.ReadAllText(path))["layers"].ToObject<string[]>() : new[] { "Default" };
                }
                return names;
            }
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < Names.Length ? Names[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
