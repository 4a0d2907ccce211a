// Stand-in for Unity's trigger physics: sphere and box colliders, OnTriggerEnter/OnTriggerExit each frame, OverlapSphere, RaycastAll, Ray and LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's trigger physics, with every collider an axis-aligned sphere or box at its
    /// transform's position. There is no rotation and no center offset, unlike Unity, where box
    /// colliders turn with the transform. Step pairs the live colliders, compares them with the
    /// previous pass and sends enter and exit messages through Engine. isTrigger and rigidbodies
    /// are never consulted and no stay message is sent, whereas Unity needs a trigger and a
    /// Rigidbody in the pair and also sends OnTriggerStay.
    /// </summary>
    public abstract class Collider : Component
    {
        private static int count;
        internal readonly int id = ++count;
        internal Vector3 center;
        internal Vector3 half;
        internal int liveFrame;
        internal bool listens;
        public bool enabled = true;
        public bool isTrigger;

        internal bool Live => !destroyed && enabled && go.inWorld && go.activeInHierarchy;

        internal bool Sphere => this is SphereCollider;

        // World centre and half extents (the radius on each axis for a sphere).
        internal abstract void Bounds();
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override void Bounds()
        {
            Vector3 s = Vector3.Abs(go.tr.lossyScale);
            float r = radius * Math.Max(s.x, Math.Max(s.y, s.z));
            center = go.tr.position;
            half = new Vector3(r, r, r);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override void Bounds()
        {
            center = go.tr.position;
            half = Vector3.Scale(size, Vector3.Abs(go.tr.lossyScale)) * 0.5f;
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform => collider.transform;
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table rather than from the project's layer settings as
        /// in Unity.
        /// </summary>
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Tower", "Cell", "Build", "Enemy" };
        private int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask m) => m.mask;

        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                m |= layer < 0 ? 0 : 1 << layer;
            }
            return m;
        }
    }

    public static class Physics
    {
        private static readonly List<Collider> live = new();
        private static Dictionary<long, (Collider, Collider)> pairs = new();
        private static Dictionary<long, (Collider, Collider)> lastPairs = new();
        private static readonly List<(Collider, Collider, bool)> events = new();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new();
            foreach (Collider c in Engine.colliders)
            {
                if (c.Live && (layerMask & (1 << c.go.layer)) != 0)
                {
                    c.Bounds();
                    if (c.Sphere ? (c.center - position).magnitude < c.half.x + radius : Distance(position, c) < radius)
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new();
            foreach (Collider c in Engine.colliders)
            {
                if (c.Live && (layerMask & (1 << c.go.layer)) != 0)
                {
                    c.Bounds();
                    float t = c.Sphere ? HitSphere(ray, c) : HitBox(ray, c);
                    if (t >= 0f && t <= maxDistance)
                    {
                        hits.Add(new RaycastHit { point = ray.origin + ray.direction * t, distance = t, collider = c });
                    }
                }
            }
            return hits.ToArray();
        }

        // Distance from a ray's origin to where it enters the sphere; -1 when it misses or starts inside.
        private static float HitSphere(Ray ray, Collider c)
        {
            Vector3 oc = ray.origin - c.center;
            float b = Vector3.Dot(oc, ray.direction);
            float cc = oc.sqrMagnitude - c.half.x * c.half.x;
            float disc = b * b - cc;
            return cc <= 0f || b > 0f || disc < 0f ? -1f : -b - MathF.Sqrt(disc);
        }

        private static float HitBox(Ray ray, Collider c)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(ray.origin, i) - Axis(c.center, i), d = Axis(ray.direction, i), h = Axis(c.half, i);
                if (MathF.Abs(d) < 1e-8f)
                {
                    if (MathF.Abs(o) > h)
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (-h - o) / d, t2 = (h - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near > 0f ? near : -1f;
        }

        private static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        // Distance from a point to a box (0 inside).
        private static float Distance(Vector3 p, Collider box)
        {
            Vector3 d = Vector3.Abs(p - box.center) - box.half;
            return new Vector3(Math.Max(d.x, 0f), Math.Max(d.y, 0f), Math.Max(d.z, 0f)).magnitude;
        }

        private static bool Overlap(Collider a, Collider b)
        {
            Vector3 d = Vector3.Abs(a.center - b.center);
            if (d.x >= a.half.x + b.half.x || d.y >= a.half.y + b.half.y || d.z >= a.half.z + b.half.z)
            {
                return false;
            }
            if (a.Sphere && b.Sphere)
            {
                return d.magnitude < a.half.x + b.half.x;
            }
            return !a.Sphere && !b.Sphere || (a.Sphere ? Distance(a.center, b) < a.half.x : Distance(b.center, a) < b.half.x);
        }

        // Finds the pairs that started or stopped overlapping since the last frame and sends their trigger messages.
        internal static void Step()
        {
            live.Clear();
            foreach (Collider c in Engine.colliders)
            {
                if (c.Live)
                {
                    c.Bounds();
                    c.liveFrame = Engine.frame;
                    c.listens = c.go.components.Exists(m => m is MonoBehaviour s && (s.Info.enter != null || s.Info.exit != null));
                    live.Add(c);
                }
            }
            (pairs, lastPairs) = (lastPairs, pairs);
            pairs.Clear();
            for (int i = 0; i < live.Count; i++)
            {
                Collider a = live[i];
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider b = live[j];
                    if ((a.listens || b.listens) && !ReferenceEquals(a.go, b.go) && Overlap(a, b))
                    {
                        long key = a.id < b.id ? (long)a.id << 32 | (uint)b.id : (long)b.id << 32 | (uint)a.id;
                        pairs[key] = (a, b);
                        if (!lastPairs.ContainsKey(key))
                        {
                            events.Add((a, b, true));
                        }
                    }
                }
            }
            foreach (KeyValuePair<long, (Collider a, Collider b)> p in lastPairs)
            {
                if (!pairs.ContainsKey(p.Key) && p.Value.a.liveFrame == Engine.frame && p.Value.b.liveFrame == Engine.frame)
                {
                    events.Add((p.Value.a, p.Value.b, false));
                }
            }
            foreach ((Collider a, Collider b, bool enter) in events)
            {
                Engine.SendTrigger(a, b, enter);
                Engine.SendTrigger(b, a, enter);
            }
            events.Clear();
        }

        internal static void Reset()
        {
            pairs.Clear();
            lastPairs.Clear();
        }
    }
}
