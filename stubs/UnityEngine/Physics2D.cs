// Stand-in for Unity's engine (UnityEngine): plain 2D physics: collider shapes, overlap events each fixed step, circle and point queries, layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Vector2 center => (Vector2)transform.position + offset;

        internal bool live => enabled && !destroyed && gameObject.activeInHierarchy;

        // Half extents of the shape's box; null when the shape takes no part in overlaps.
        internal virtual Vector2? HalfSize => null;
        internal virtual float? Radius => null;

        internal bool Contains(Vector2 p) => DistanceTo(p) <= 0f;

        // Distance from a point to the shape (0 or less inside).
        internal float DistanceTo(Vector2 p)
        {
            Vector2 c = center;
            if (Radius is float r)
                return Vector2.Distance(p, c) - r;
            if (HalfSize is Vector2 h)
            {
                float dx = Math.Max(Math.Abs(p.x - c.x) - h.x, 0f), dy = Math.Max(Math.Abs(p.y - c.y) - h.y, 0f);
                return (float)Math.Sqrt(dx * dx + dy * dy);
            }
            return float.PositiveInfinity;
        }

        // Whether two shapes overlap; point is on their shared area, normal points from 'other' towards this.
        internal bool Touches(Collider2D other, out Vector2 point, out Vector2 normal)
        {
            point = normal = Vector2.zero;
            Vector2 a = center, b = other.center;
            if (HalfSize is Vector2 ha && other.HalfSize is Vector2 hb)
            {
                float ox = ha.x + hb.x - Math.Abs(a.x - b.x), oy = ha.y + hb.y - Math.Abs(a.y - b.y);
                if (ox < 0f || oy < 0f)
                    return false;
                float minX = Math.Max(a.x - ha.x, b.x - hb.x), maxX = Math.Min(a.x + ha.x, b.x + hb.x);
                float minY = Math.Max(a.y - ha.y, b.y - hb.y), maxY = Math.Min(a.y + ha.y, b.y + hb.y);
                point = new Vector2((minX + maxX) / 2, (minY + maxY) / 2);
                normal = ox < oy ? new Vector2(Math.Sign(a.x - b.x), 0) : new Vector2(0, Math.Sign(a.y - b.y));
                return true;
            }
            if (Radius is float ra)
            {
                float d = other.DistanceTo(a);
                if (d > ra)
                    return false;
                Vector2 toward = other.Radius.HasValue ? b : new Vector2(Math.Clamp(a.x, b.x - other.HalfSize.Value.x, b.x + other.HalfSize.Value.x), Math.Clamp(a.y, b.y - other.HalfSize.Value.y, b.y + other.HalfSize.Value.y));
                Vector2 n = a - toward;
                float m = n.magnitude;
                normal = m > 1e-5f ? n / m : Vector2.up;
                point = a - normal * Math.Min(ra, Math.Max(m, 0f));
                return true;
            }
            if (other.Radius.HasValue && HalfSize.HasValue && other.Touches(this, out point, out normal))
            {
                normal = -normal;
                return true;
            }
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2? HalfSize => size / 2f;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float? Radius => radius;
    }

    // A body of its own for the colliders on its object and below it (see Physics2D.SameBody); no dynamics.
    public class Rigidbody2D : Component
    {
    }

    public class PolygonCollider2D : Collider2D
    {
    }

    public class EdgeCollider2D : Collider2D
    {
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public ContactPoint2D[] contacts { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct LayerMask
    {
        // Unity's built-in layers and the game's own: enemies on 11 (the Bomb's 1 << 11), bosses on 12.
        private static readonly string[] _names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            null, null, null, "Enemy", "Boss"
        };

        public static int NameToLayer(string layerName) => Array.IndexOf(_names, layerName);
    }

    public static class Physics2D
    {
        public const int AllLayers = -1;
        private static readonly Dictionary<(Collider2D, Collider2D), bool> _touching = new Dictionary<(Collider2D, Collider2D), bool>();

        private static List<Collider2D> LiveColliders()
        {
            var list = new List<Collider2D>();
            foreach (GameObject go in Engine.Objects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider2D col && col.enabled)
                            list.Add(col);
            return list;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = AllLayers) =>
            LiveColliders().Where(c => ((1 << c.gameObject.layer) & layerMask) != 0 && c.DistanceTo(point) <= radius).ToArray();

        // A point test at the origin: the newest collider there, whatever the direction and distance.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = AllLayers)
        {
            Collider2D hit = LiveColliders().LastOrDefault(c => ((1 << c.gameObject.layer) & layerMask) != 0 && c.Contains(origin));
            return new RaycastHit2D { collider = hit };
        }

        // One fixed step: pairs that begin to overlap get Enter messages, pairs that stop (or whose collider goes away) get Exit.
        internal static void Step()
        {
            List<Collider2D> colliders = LiveColliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (a.GetInstanceID() > b.GetInstanceID())
                        (a, b) = (b, a);
                    if (SameBody(a.transform, b.transform) || !a.Touches(b, out Vector2 point, out Vector2 normal))
                        continue;
                    now.Add((a, b));
                    if (_touching.ContainsKey((a, b)))
                        continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    _touching[(a, b)] = trigger;
                    if (trigger)
                    {
                        Tell(a, "OnTriggerEnter2D", b);
                        Tell(b, "OnTriggerEnter2D", a);
                    }
                    else
                    {
                        Tell(a, "OnCollisionEnter2D", Collision(b, point, normal));
                        Tell(b, "OnCollisionEnter2D", Collision(a, point, -normal));
                    }
                }
            }
            foreach (var pair in _touching.ToArray())
            {
                (Collider2D a, Collider2D b) = pair.Key;
                if (now.Contains(pair.Key))
                    continue;
                _touching.Remove(pair.Key);
                if (pair.Value)
                {
                    Tell(a, "OnTriggerExit2D", b);
                    Tell(b, "OnTriggerExit2D", a);
                }
                else
                {
                    Tell(a, "OnCollisionExit2D", Collision(b, a.center, Vector2.zero));
                    Tell(b, "OnCollisionExit2D", Collision(a, b.center, Vector2.zero));
                }
            }
        }

        // Colliders of one object or of an object and its descendants move as one body and never meet, except a
        // descendant's that has a Rigidbody2D of its own (a body of its own, as a Stone Boss's fist).
        private static bool SameBody(Transform a, Transform b) => InBodyOf(a, b) || InBodyOf(b, a);

        private static bool InBodyOf(Transform descendant, Transform ancestor)
        {
            for (Transform t = descendant; t != null; t = t.parent)
            {
                if (t == ancestor)
                    return true;
                if (t.GetComponent<Rigidbody2D>() != null)
                    return false;
            }
            return false;
        }

        private static Collision2D Collision(Collider2D other, Vector2 point, Vector2 normal) => new Collision2D
        {
            collider = other,
            contacts = new[] { new ContactPoint2D { point = point, normal = normal } }
        };

        // Physics messages go to every script on the collider's (active) object, enabled or not, as in Unity.
        private static void Tell(Collider2D to, string message, object arg)
        {
            if (to.destroyed || !to.gameObject.activeInHierarchy)
                return;
            foreach (Component c in to.gameObject.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    Engine.Send(mb, message, arg);
        }

        internal static void Reset() => _touching.Clear();
    }
}
