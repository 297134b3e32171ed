// Stand-in of the Unity engine API: Physics and Physics2D raycasts, tested against the world bounds of the
// active, enabled colliders (layer mask and trigger rule honoured). There is no simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public struct RaycastHit2D
    {
        public float distance { get; set; }
        public Collider2D collider { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        static Physics() => EngineLoop.Resetting += () => queriesHitTriggers = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = Hits(origin, direction, maxDistance, layerMask, queryTriggerInteraction).FirstOrDefault();
            return hitInfo.collider != null;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var hit in Hits(origin, direction, maxDistance, layerMask, queryTriggerInteraction))
            {
                if (n == results.Length) break;
                // Results here come nearest first. Unity fills RaycastNonAlloc results in no
                // guaranteed order.
                results[n++] = hit;
            }
            return n;
        }

        /// <summary>Hits nearest first; as in Unity, a ray starting inside a collider does not hit it.</summary>
        static IEnumerable<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.UseGlobal ? queriesHitTriggers : q == QueryTriggerInteraction.Collide;
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            // Every collider is hit as its world-space axis-aligned bounds, with the normal taken
            // from a face of that box. Unity tests the real shape, so a sphere, a capsule, a mesh
            // or a rotated box is hit here at a point that Unity would not report.
            foreach (var c in Colliders<Collider>(layerMask))
                if (c.enabled && (triggers || !c.isTrigger) && RayBox(origin, dir, c.bounds, 3, out float t, out Vector3 n) && t > 0f && t <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c });
            return hits.OrderBy(h => h.distance);
        }

        internal static IEnumerable<T> Colliders<T>(int layerMask) where T : Component
        {
            foreach (var go in EngineLoop.s_GameObjects.ToArray())
                if (go && go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (var c in go.m_Components.OfType<T>()) if (c) yield return c;
        }

        /// <summary>Slab test of a ray (unit direction) against an axis-aligned box in the first dims axes:
        /// the entry distance (negative when the origin is inside) and the entry face's normal.</summary>
        internal static bool RayBox(Vector3 o, Vector3 d, Bounds b, int dims, out float tEnter, out Vector3 normal)
        {
            tEnter = float.NegativeInfinity; normal = default;
            float tExit = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < dims; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normal = default;
                    normal[i] = d[i] > 0f ? -1f : 1f;
                }
                tExit = Math.Min(tExit, t2);
            }
            return tEnter <= tExit && tExit >= 0f;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;

        static Physics2D() => EngineLoop.Resetting += () => { queriesHitTriggers = true; queriesStartInColliders = true; };

        /// <summary>The nearest hit; a ray starting inside a collider hits it at distance 0 while queriesStartInColliders is true.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D();
            var dir = direction.normalized;
            foreach (var c in Physics.Colliders<Collider2D>(layerMask))
            {
                if (!c.enabled || (c.isTrigger && !queriesHitTriggers)) continue;
                var b = c.bounds;
                // A 2D collider is also tested as its axis-aligned bounds. A rotated box or a
                // polygon is hit wherever its enclosing rectangle is hit, not where its actual
                // edges lie as in Unity.
                if (!Physics.RayBox(origin, dir, b, 2, out float t, out _) || t > distance) continue;
                if (t < 0f)
                {
                    if (!queriesStartInColliders) continue;
                    t = 0f;
                }
                if (best.collider == null || t < best.distance)
                    best = new RaycastHit2D { distance = t, collider = c };
            }
            return best;
        }
    }
}
