// Stand-in for the Unity engine: plain 2D physics (colliders, bodies, trigger messages, casts).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public struct LayerMask
    {
        /// <summary>The project's layers; 12 holds shadows and decals.</summary>
        static readonly string[] s_Names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Enemies", "NPCs", "DynamicShadows", "Shadows"
        };

        public int value;

        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

        public static int NameToLayer(string name) { return Array.IndexOf(s_Names, name); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public float mass = 1;
        public float angularVelocity;
        public Vector2 velocity;
        [NonSerialized] Vector2? m_MoveTarget;
        [NonSerialized] Vector2 m_Force;
        [NonSerialized] float m_Torque;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public float rotation { get { return transform.eulerAngles.z; } }

        /// <summary>Moves the body to the position at the next physics step.</summary>
        public void MovePosition(Vector2 target) { m_MoveTarget = target; }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += force / mass;
            else m_Force += force;
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(transform.TransformDirection(relativeForce), mode);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            // Both torque modes divide by mass in this stub, while Unity divides angular change by
            // the body's rotational inertia, so spin rates differ from Unity for the same torque.
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / mass * Mathf.Rad2Deg;
            else m_Torque += torque;
        }

        internal void Step(float dt)
        {
            if (!gameObject.activeInHierarchy || bodyType == RigidbodyType2D.Static) return;
            if (m_MoveTarget.HasValue)
            {
                position = m_MoveTarget.Value;
                m_MoveTarget = null;
            }
            // Dynamic bodies get no gravity, drag or collision response here, unlike Unity, where
            // a dynamic body falls under Physics2D.gravity by default and is pushed out of solid
            // colliders.
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                velocity += m_Force / mass * dt;
                angularVelocity += m_Torque / mass * Mathf.Rad2Deg * dt;
            }
            m_Force = Vector2.zero;
            m_Torque = 0;
            if (velocity != Vector2.zero) position += velocity * dt;
            if (angularVelocity != 0) transform.Rotate(0, 0, angularVelocity * dt);
        }

        internal override void OnAttached() { Physics2D.s_Bodies.Add(this); }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        public Bounds bounds
        {
            get
            {
                var s = Shape();
                var ext = s.isCircle ? new Vector2(s.radius, s.radius)
                    : new Vector2(Mathf.Abs(s.axisX.x) * s.half.x + Mathf.Abs(s.axisY.x) * s.half.y,
                                  Mathf.Abs(s.axisX.y) * s.half.x + Mathf.Abs(s.axisY.y) * s.half.y);
                return new Bounds(new Vector3(s.center.x, s.center.y, transform.position.z), ext * 2);
            }
        }

        internal override void OnAttached() { Physics2D.s_Colliders.Add(this); }

        internal virtual Physics2D.WorldShape Shape() { return default(Physics2D.WorldShape); }

        internal Physics2D.WorldShape BaseShape()
        {
            var t = transform;
            var s = new Physics2D.WorldShape { center = t.TransformPoint(offset) };
            s.axisX = ((Vector2)t.TransformDirection(Vector3.right)).normalized;
            s.axisY = ((Vector2)t.TransformDirection(Vector3.up)).normalized;
            return s;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Physics2D.WorldShape Shape()
        {
            var s = BaseShape();
            var scale = transform.lossyScale;
            s.half = new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y)) * 0.5f;
            return s;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Physics2D.WorldShape Shape()
        {
            var s = BaseShape();
            var scale = transform.lossyScale;
            s.isCircle = true;
            s.radius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            return s;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        static HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

        internal struct WorldShape
        {
            public bool isCircle;
            public Vector2 center, axisX, axisY, half;
            public float radius;
        }

        internal static void Reset()
        {
            s_Colliders.Clear();
            s_Bodies.Clear();
            s_Touching.Clear();
        }

        static bool Live(Collider2D c) { return !c.m_Destroyed && c.enabled && c.gameObject.activeInHierarchy; }

        /// <summary>One physics step: bodies move, then trigger pairs enter, stay and exit.</summary>
        internal static void Simulate(float dt)
        {
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            foreach (var b in s_Bodies.ToArray()) b.Step(dt);
            s_Colliders.RemoveAll(c => c.m_Destroyed && !Touches(c));
            var live = s_Colliders.FindAll(Live);
            var shapes = live.ConvertAll(c => c.Shape());
            var bodies = live.ConvertAll(c => c.attachedRigidbody);
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i]; var b = live[j];
                    // Pairs with no trigger are dropped, so this stub never sends
                    // OnCollisionEnter2D, OnCollisionStay2D or OnCollisionExit2D, which Unity
                    // sends for solid contacts.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (bodies[i] == null && bodies[j] == null) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                    if (!Overlap(shapes[i], shapes[j])) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(key);
                }
            var before = s_Touching;
            s_Touching = now;
            foreach (var p in before)
                if (!now.Contains(p)) Send(p, "OnTriggerExit2D");
            foreach (var p in now)
                Send(p, before.Contains(p) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
        }

        static bool Touches(Collider2D c)
        {
            foreach (var p in s_Touching) if (p.Item1 == (object)c || p.Item2 == (object)c) return true;
            return false;
        }

        static void Send((Collider2D, Collider2D) pair, string message)
        {
            SendTo(pair.Item1, pair.Item2, message);
            SendTo(pair.Item2, pair.Item1, message);
        }

        static void SendTo(Collider2D self, Collider2D other, string message)
        {
            if (self.m_Destroyed || !self.gameObject.activeInHierarchy) return;
            self.gameObject.SendMessage(message, other);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) body.gameObject.SendMessage(message, other);
        }

        internal static bool Overlap(WorldShape a, WorldShape b)
        {
            if (a.isCircle && b.isCircle)
                return (a.center - b.center).sqrMagnitude <= (a.radius + b.radius) * (a.radius + b.radius);
            if (a.isCircle) return CircleBox(a, b);
            if (b.isCircle) return CircleBox(b, a);
            foreach (var axis in new[] { a.axisX, a.axisY, b.axisX, b.axisY })
            {
                float ra = a.half.x * Mathf.Abs(Vector2.Dot(a.axisX, axis)) + a.half.y * Mathf.Abs(Vector2.Dot(a.axisY, axis));
                float rb = b.half.x * Mathf.Abs(Vector2.Dot(b.axisX, axis)) + b.half.y * Mathf.Abs(Vector2.Dot(b.axisY, axis));
                if (Mathf.Abs(Vector2.Dot(b.center - a.center, axis)) > ra + rb) return false;
            }
            return true;
        }

        static bool CircleBox(WorldShape c, WorldShape box)
        {
            var d = c.center - box.center;
            float lx = Mathf.Clamp(Vector2.Dot(d, box.axisX), -box.half.x, box.half.x);
            float ly = Mathf.Clamp(Vector2.Dot(d, box.axisY), -box.half.y, box.half.y);
            var closest = box.center + box.axisX * lx + box.axisY * ly;
            return (c.center - closest).sqrMagnitude <= c.radius * c.radius;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CircleCast(origin, 0, direction, distance, layerMask);
        }

        /// <summary>The first enabled non-trigger collider in the mask that a circle moving from
        /// origin along direction touches; one the circle starts in is hit at fraction 0.</summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var dir = direction.normalized;
            var best = new RaycastHit2D();
            float bestT = float.PositiveInfinity;
            foreach (var c in s_Colliders.ToArray())
            {
                // Trigger colliders are always skipped here, while Unity's queries hit triggers by
                // default, since Physics2D.queriesHitTriggers starts true.
                if (!Live(c) || c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t = Cast(c.Shape(), origin, dir, radius);
                if (t < 0 || t > distance || t >= bestT) continue;
                bestT = t;
                best.collider = c;
                best.distance = t;
                best.fraction = float.IsPositiveInfinity(distance) || distance <= 0 ? 0 : t / distance;
                // This stores the centre of the moving circle, which matches Unity for a ray; for
                // a cast with a radius, Unity puts the contact on the collider's surface in point
                // and the circle's centre in centroid.
                best.point = origin + dir * t;
                // The normal points from the collider's centre to the hit point, where Unity gives
                // the surface normal, so for boxes the two differ away from face centres.
                var away = best.point - c.Shape().center;
                best.normal = away.sqrMagnitude > 0 ? away.normalized : -dir;
            }
            return best;
        }

        /// <summary>Distance along dir at which a circle of radius r first touches the shape, or -1.</summary>
        static float Cast(WorldShape s, Vector2 o, Vector2 dir, float r)
        {
            if (s.isCircle) return RayCircle(o, dir, s.center, s.radius + r);
            var d = o - s.center;
            var lo = new Vector2(Vector2.Dot(d, s.axisX), Vector2.Dot(d, s.axisY));
            var ld = new Vector2(Vector2.Dot(dir, s.axisX), Vector2.Dot(dir, s.axisY));
            float best = Min(RayBox(lo, ld, new Vector2(s.half.x + r, s.half.y)), RayBox(lo, ld, new Vector2(s.half.x, s.half.y + r)));
            if (r > 0)
                foreach (var corner in new[] { s.half, -s.half, new Vector2(s.half.x, -s.half.y), new Vector2(-s.half.x, s.half.y) })
                    best = Min(best, RayCircle(lo, ld, corner, r));
            return best;
        }

        static float Min(float a, float b)
        {
            if (a < 0) return b;
            if (b < 0) return a;
            return Math.Min(a, b);
        }

        static float RayCircle(Vector2 o, Vector2 dir, Vector2 center, float r)
        {
            var m = o - center;
            float c = Vector2.Dot(m, m) - r * r;
            if (c <= 0) return 0;
            float b = Vector2.Dot(m, dir);
            if (b > 0) return -1;
            float disc = b * b - c;
            if (disc < 0) return -1;
            return -b - Mathf.Sqrt(disc);
        }

        static float RayBox(Vector2 o, Vector2 dir, Vector2 half)
        {
            float tmin = 0, tmax = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? dir.x : dir.y, hi = i == 0 ? half.x : half.y;
                if (Math.Abs(di) < 1E-09f)
                {
                    if (oi < -hi || oi > hi) return -1;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return -1;
            }
            return tmin;
        }
    }
}
