// Stand-in for Unity physics: colliders with real ray/overlap tests, Rigidbody and CharacterController moved by a light solver, trigger messages, Physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point, normal, barycentricCoordinate;
        public float distance;
        public int triangleIndex;
        public Vector2 textureCoord, textureCoord2;
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> s_All = new List<Collider>();
        bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger;
        public float contactOffset = 0.01f;
        /// <summary>
        /// These fields hold the rendering Material type, whereas in Unity these properties hold a
        /// PhysicMaterial. Here they are not read by any query or by the solver.
        /// </summary>
        public Material material, sharedMaterial;

        public Collider() { s_All.Add(this); PhysicsWorld.Ensure(); }

        internal bool Live { get { return m_Enabled && !m_Destroyed && gameObject != null && gameObject.activeInHierarchy; } }
        public Rigidbody attachedRigidbody { get { return gameObject != null ? GetComponentInParent<Rigidbody>() : null; } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // Ray in world space, direction normalised; inflate grows the shape (sphere casts).
        internal virtual bool RayTest(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            return Physics.RayBox(this, ray, maxDistance, bounds, inflate, out hit);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            Ray r = new Ray(ray.origin, ray.direction.normalized);
            return RayTest(r, maxDistance, 0f, out hitInfo);
        }

        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }
        public Vector3 ClosestPointOnBounds(Vector3 position) { Bounds b = bounds; return Vector3.Max(b.min, Vector3.Min(b.max, position)); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds { get { return Physics.TransformBounds(new Bounds(center, size), transform); } }
        internal override bool RayTest(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            Vector3 s = transform.lossyScale;
            // A sphere cast grows the box by the radius on every face, so its edges and corners
            // stay sharp where Unity's swept sphere rounds them. The hit point then lies on the
            // grown box, not on the collider surface as in Unity.
            Vector3 grow = inflate > 0f ? new Vector3(2f * inflate / Mathf.Max(Mathf.Abs(s.x), 1e-6f), 2f * inflate / Mathf.Max(Mathf.Abs(s.y), 1e-6f), 2f * inflate / Mathf.Max(Mathf.Abs(s.z), 1e-6f)) : Vector3.zero;
            return Physics.RayLocalBox(this, ray, maxDistance, new Bounds(center, size + grow), out hit);
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 l = transform.InverseTransformPoint(position);
            Vector3 h = size * 0.5f;
            l = Vector3.Max(center - h, Vector3.Min(center + h, l));
            return transform.TransformPoint(l);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); } }
        internal override bool RayTest(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            // For a sphere cast the cast radius is added to the sphere's, so the hit point lies on
            // that larger sphere rather than at the contact on the collider, which is what Unity
            // reports.
            return Physics.RaySphere(this, ray, maxDistance, WorldCenter, WorldRadius + inflate, out hit);
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = WorldCenter, d = position - c; float r = WorldRadius;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal virtual void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            float axisScale = Mathf.Abs(direction == 0 ? s.x : direction == 1 ? s.y : s.z);
            float radScale = direction == 0 ? Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)) : direction == 1 ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)) : Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            r = radius * radScale;
            float half = Mathf.Max(0f, height * axisScale * 0.5f - r);
            Vector3 axis = direction == 0 ? transform.right : direction == 1 ? transform.up : transform.forward;
            Vector3 c = transform.TransformPoint(center);
            a = c - axis * half; b = c + axis * half;
        }
        public override Bounds bounds
        {
            get { Vector3 a, b; float r; Segment(out a, out b, out r); Bounds bb = new Bounds(a, Vector3.one * 2f * r); bb.Encapsulate(new Bounds(b, Vector3.one * 2f * r)); return bb; }
        }
        internal override bool RayTest(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            Vector3 a, b; float r; Segment(out a, out b, out r);
            return Physics.RayCapsule(this, ray, maxDistance, a, b, r + inflate, out hit);
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 a, b; float r; Segment(out a, out b, out r);
            Vector3 q = Physics.ClosestOnSegment(a, b, position), d = position - q;
            return d.magnitude <= r ? position : q + d.normalized * r;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        public override Bounds bounds { get { return sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : Physics.TransformBounds(sharedMesh.bounds, transform); } }
        internal override bool RayTest(Ray ray, float maxDistance, float inflate, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (sharedMesh == null) return false;
            // A convex mesh, and any sphere cast against a mesh, is tested against the world
            // bounding box rather than the hull or triangles Unity uses.
            if (convex || inflate > 0f) return Physics.RayBox(this, ray, maxDistance, bounds, inflate, out hit);
            RaycastHit bh;
            if (!Physics.RayBox(this, ray, maxDistance, bounds, 0f, out bh) && !bounds.Contains(ray.origin)) return false;
            return Physics.RayLocalMesh(this, sharedMesh, ray, maxDistance, out hit);
        }
    }

    public class CharacterController : CapsuleCollider
    {
        public float slopeLimit = 45f, stepOffset = 0.3f, skinWidth = 0.08f, minMoveDistance = 0.001f;
        public bool detectCollisions = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        public CharacterController() { height = 2f; radius = 0.5f; }

        internal override void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 c = transform.position + center;
            r = radius; float half = Mathf.Max(0f, height * 0.5f - r);
            a = c - Vector3.up * half; b = c + Vector3.up * half;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            if (motion.magnitude < minMoveDistance) { velocity = Vector3.zero; return collisionFlags; }
            {
                // Horizontal then vertical, each stopped at the first collider in the way.
                Vector3 h = new Vector3(motion.x, 0f, motion.z), v = new Vector3(0f, motion.y, 0f);
                // Each sweep is a single ray from the centre, so obstacles the ray misses are not
                // met. A blocked step simply stops, with no sliding along walls or climbing steps
                // as in Unity, and slopeLimit and stepOffset are never read.
                if (SweepStep(h, radius)) flags |= CollisionFlags.Sides;
                if (SweepStep(v, height * 0.5f)) flags |= motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
            }
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
            return flags;
        }

        bool SweepStep(Vector3 step, float extent)
        {
            float len = step.magnitude;
            if (len < 1e-7f) return false;
            Vector3 dir = step / len, c = transform.position + center;
            RaycastHit hit;
            if (Physics.RaycastInternal(new Ray(c, dir), len + extent + skinWidth, Physics.DefaultRaycastLayers, this, false, 0f, out hit))
            {
                float allowed = Mathf.Max(0f, hit.distance - extent - skinWidth);
                transform.position += dir * Mathf.Min(allowed, len);
                return true;
            }
            transform.position += step;
            return false;
        }

        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            m_Fall = (isGrounded ? 0f : m_Fall) + Physics.gravity.y * dt;
            Move(new Vector3(speed.x, m_Fall, speed.z) * dt);
            return isGrounded;
        }
        float m_Fall;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic, useGravity = true, detectCollisions = true;
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f, sleepThreshold = 0.005f;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 centerOfMass, inertiaTensor = Vector3.one;
        Vector3 m_Force, m_Torque;
        bool m_Sleeping;

        public Rigidbody() { PhysicsWorld.s_Bodies.Add(this); PhysicsWorld.Ensure(); }

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Force += force * mass; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            m_Sleeping = false;
            // Torque is divided by mass, not by the inertia tensor Unity uses, and inertiaTensor
            // is never read.
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) m_Torque += mode == ForceMode.Force ? torque / mass : torque;
            else angularVelocity += mode == ForceMode.Impulse ? torque / mass : torque;
        }
        public void AddExplosionForce(float force, Vector3 explosionPosition, float radius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (radius > 0f && dist > radius) return;
            float f = radius > 0f ? force * (1f - dist / radius) : force;
            // The upward part is added to the direction here, while Unity instead moves the
            // explosion centre down by upwardsModifier when it works out the direction.
            AddForce((d.normalized + Vector3.up * upwardsModifier).normalized * f, mode);
        }
        /// <summary>
        /// Moves the transform at once, while Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        public void Sleep() { m_Sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { m_Sleeping = false; }
        public bool IsSleeping() { return m_Sleeping; }

        internal void Step(float dt)
        {
            // A body sleeps only through Sleep(), since sleepThreshold is never read. Unity also
            // puts slow bodies to sleep on its own.
            if (isKinematic || m_Sleeping || gameObject == null || !gameObject.activeInHierarchy) { m_Force = m_Torque = Vector3.zero; return; }
            Vector3 acc = m_Force / mass + (useGravity ? Physics.gravity : Vector3.zero);
            velocity = (velocity + acc * dt) * Mathf.Clamp01(1f - drag * dt);
            angularVelocity = (angularVelocity + m_Torque * dt) * Mathf.Clamp01(1f - angularDrag * dt);
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            m_Force = m_Torque = Vector3.zero;
            Vector3 v = velocity;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            velocity = v;
            float len = v.magnitude * dt;
            if (len > 1e-7f)
            {
                // Stop at the first solid collider ahead of the body's own colliders.
                Collider own = GetComponentInChildren<Collider>();
                Bounds b = own != null ? own.bounds : new Bounds(transform.position, Vector3.zero);
                Vector3 dir = v.normalized;
                float extent = Mathf.Abs(dir.x) * b.extents.x + Mathf.Abs(dir.y) * b.extents.y + Mathf.Abs(dir.z) * b.extents.z;
                RaycastHit hit;
                // One ray from the centre of the first collider's bounds is all the contact
                // handling, so bodies never push one another or bounce. On contact the velocity
                // only loses its part along the normal, with no restitution or friction.
                if (detectCollisions && own != null && Physics.RaycastInternal(new Ray(b.center, dir), len + extent, Physics.DefaultRaycastLayers, own, false, 0f, out hit))
                {
                    transform.position += dir * Mathf.Max(0f, hit.distance - extent);
                    velocity = v - hit.normal * Vector3.Dot(v, hit.normal);
                }
                else transform.position += v * dt;
            }
            Vector3 w = angularVelocity;
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            if (w.magnitude > 1e-7f) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
        }
    }

    // Fixed-step driver: integrates bodies and sends OnTriggerEnter/Stay/Exit for moving colliders (those with a Rigidbody or CharacterController).
    static class PhysicsWorld
    {
        internal static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static bool s_Hooked;
        static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        internal static void Ensure()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineHost.FixedStep += Step;
        }

        static void Step()
        {
            if (!Physics.autoSimulation) return;
            s_Bodies.RemoveAll(b => b == null);
            foreach (Rigidbody b in s_Bodies.ToArray()) b.Step(Time.fixedDeltaTime);
            Triggers();
        }

        static void Triggers()
        {
            Collider.s_All.RemoveAll(c => c == null);
            List<Collider> movers = new List<Collider>(), triggers = new List<Collider>();
            foreach (Collider c in Collider.s_All)
            {
                if (!c.Live) continue;
                if (c.isTrigger) triggers.Add(c);
                // Only colliders with a Rigidbody or CharacterController count as movers, and
                // pairs are only trigger against mover. So a trigger carrying a Rigidbody sends
                // nothing when it overlaps a static collider, which Unity does report. Overlap is
                // tested by bounding boxes, and no OnCollision messages are sent at all.
                if (c is CharacterController || c.attachedRigidbody != null) movers.Add(c);
            }
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            if (triggers.Count > 0)
                foreach (Collider t in triggers)
                {
                    Bounds tb = t.bounds;
                    foreach (Collider m in movers)
                    {
                        if (m == t || m.gameObject == t.gameObject || Physics.Ignored(t, m)) continue;
                        if (tb.Intersects(m.bounds)) now.Add((t, m));
                    }
                }
            foreach (var p in now)
            {
                string msg = s_Touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(p.Item1, msg, p.Item2); Send(p.Item2, msg, p.Item1);
            }
            foreach (var p in s_Touching)
                if (!now.Contains(p)) { Send(p.Item1, "OnTriggerExit", p.Item2); Send(p.Item2, "OnTriggerExit", p.Item1); }
            s_Touching = now;
        }

        static void Send(Collider to, string msg, Collider other)
        {
            if (to == null || other == null || to.gameObject == null) return;
            to.gameObject.SendMessage(msg, other, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true, queriesHitBackfaces, autoSimulation = true, autoSyncTransforms;
        public static float bounceThreshold = 2f, defaultContactOffset = 0.01f;
        static readonly HashSet<(Collider, Collider)> s_IgnoredPairs = new HashSet<(Collider, Collider)>();
        static readonly bool[,] s_IgnoredLayers = new bool[32, 32];

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { s_IgnoredPairs.Add((a, b)); s_IgnoredPairs.Add((b, a)); } else { s_IgnoredPairs.Remove((a, b)); s_IgnoredPairs.Remove((b, a)); }
        }
        public static bool GetIgnoreCollision(Collider a, Collider b) { return s_IgnoredPairs.Contains((a, b)); }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { s_IgnoredLayers[layer1, layer2] = s_IgnoredLayers[layer2, layer1] = ignore; }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return s_IgnoredLayers[layer1, layer2]; }
        internal static bool Ignored(Collider a, Collider b)
        {
            return s_IgnoredPairs.Contains((a, b)) || s_IgnoredLayers[a.gameObject.layer & 31, b.gameObject.layer & 31];
        }
        public static void SyncTransforms() { }
        /// <summary>
        /// Does nothing here, whereas in Unity it advances the simulation by step. With
        /// autoSimulation off, this stub's bodies never move.
        /// </summary>
        public static void Simulate(float step) { }

        // ---------- geometry helpers ----------
        internal static Bounds TransformBounds(Bounds local, Transform t)
        {
            Vector3 mn = local.min, mx = local.max;
            Bounds b = new Bounds(t.TransformPoint(mn), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
            return b;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a; float l = ab.sqrMagnitude;
            if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        static bool Slab(Vector3 o, Vector3 d, Vector3 mn, Vector3 mx, out float tEnter, out int axis, out float sign)
        {
            tEnter = float.NegativeInfinity; float tExit = float.PositiveInfinity; axis = 0; sign = -1f;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i], lo = mn[i], hi = mx[i];
                if (Mathf.Abs(di) < 1e-12f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di, s = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tEnter) { tEnter = t1; axis = i; sign = s; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            if (tExit < 0f) return false;
            // A ray that starts inside the box is reported as a hit at distance zero, while
            // Unity's raycasts do not detect a collider that contains the origin.
            if (tEnter < 0f) tEnter = 0f;
            return true;
        }

        internal static bool RayBox(Collider c, Ray ray, float maxDistance, Bounds box, float inflate, out RaycastHit hit)
        {
            hit = new RaycastHit { triangleIndex = -1 };
            if (inflate > 0f) box.Expand(inflate * 2f);
            float t; int axis; float s;
            if (!Slab(ray.origin, ray.direction, box.min, box.max, out t, out axis, out s) || t > maxDistance) return false;
            Vector3 n = Vector3.zero; n[axis] = s;
            hit.m_Collider = c; hit.distance = t; hit.normal = n; hit.point = ray.origin + ray.direction * t - n * inflate;
            return true;
        }

        internal static bool RayLocalBox(Collider c, Ray ray, float maxDistance, Bounds box, out RaycastHit hit)
        {
            hit = new RaycastHit { triangleIndex = -1 };
            Transform tr = c.transform;
            Vector3 o = tr.InverseTransformPoint(ray.origin), d = tr.InverseTransformVector(ray.direction);
            float t; int axis; float s;
            if (!Slab(o, d, box.min, box.max, out t, out axis, out s) || t > maxDistance) return false;
            Vector3 ln = Vector3.zero; ln[axis] = s;
            Vector3 sc = tr.lossyScale;
            Vector3 wn = tr.rotation * new Vector3(ln.x / NonZero(sc.x), ln.y / NonZero(sc.y), ln.z / NonZero(sc.z));
            hit.m_Collider = c; hit.distance = t; hit.point = ray.origin + ray.direction * t; hit.normal = wn.normalized;
            return true;
        }
        static float NonZero(float f) { return Mathf.Abs(f) < 1e-9f ? 1e-9f : f; }

        internal static bool RaySphere(Collider c, Ray ray, float maxDistance, Vector3 center, float r, out RaycastHit hit)
        {
            hit = new RaycastHit { triangleIndex = -1 };
            Vector3 oc = ray.origin - center;
            float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            // In the same way, an origin inside the sphere gives a hit at distance zero, which
            // Unity would not report.
            float t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            if (t > maxDistance) return false;
            Vector3 p = ray.origin + ray.direction * t;
            hit.m_Collider = c; hit.distance = t; hit.point = p; hit.normal = cc <= 0f ? -ray.direction : (p - center).normalized;
            return true;
        }

        internal static bool RayCapsule(Collider c, Ray ray, float maxDistance, Vector3 a, Vector3 b, float r, out RaycastHit hit)
        {
            RaycastHit best = new RaycastHit { triangleIndex = -1 }, h;
            bool found = false;
            if (RaySphere(c, ray, maxDistance, a, r, out h)) { best = h; found = true; }
            if (RaySphere(c, ray, maxDistance, b, r, out h) && (!found || h.distance < best.distance)) { best = h; found = true; }
            Vector3 axis = b - a; float len = axis.magnitude;
            if (len > 1e-6f)
            {
                axis /= len;
                Vector3 oc = ray.origin - a;
                Vector3 dp = ray.direction - axis * Vector3.Dot(ray.direction, axis), op = oc - axis * Vector3.Dot(oc, axis);
                float qa = dp.sqrMagnitude, qb = 2f * Vector3.Dot(dp, op), qc = op.sqrMagnitude - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    if (qc <= 0f) t = 0f;
                    if (t >= 0f && t <= maxDistance)
                    {
                        Vector3 p = ray.origin + ray.direction * t;
                        float along = Vector3.Dot(p - a, axis);
                        if (along >= 0f && along <= len && (!found || t < best.distance))
                        {
                            Vector3 q = a + axis * along;
                            best = new RaycastHit { m_Collider = c, distance = t, point = p, normal = qc <= 0f ? -ray.direction : (p - q).normalized, triangleIndex = -1 };
                            found = true;
                        }
                    }
                }
            }
            hit = best;
            return found;
        }

        internal static bool RayLocalMesh(Collider c, Mesh mesh, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit { triangleIndex = -1 };
            Transform tr = c.transform;
            Vector3 o = tr.InverseTransformPoint(ray.origin), d = tr.InverseTransformVector(ray.direction);
            Vector3[] v = mesh.vertices; int[] tri = mesh.triangles;
            float best = maxDistance; int bestTri = -1; float bu = 0f, bv = 0f;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 p0 = v[tri[i]], p1 = v[tri[i + 1]], p2 = v[tri[i + 2]];
                Vector3 e1 = p1 - p0, e2 = p2 - p0, pv = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, pv);
                if (Mathf.Abs(det) < 1e-12f) continue;
                if (det < 0f && !queriesHitBackfaces) continue;
                float inv = 1f / det;
                Vector3 tv = o - p0;
                float u = Vector3.Dot(tv, pv) * inv;
                if (u < 0f || u > 1f) continue;
                Vector3 qv = Vector3.Cross(tv, e1);
                float w = Vector3.Dot(d, qv) * inv;
                if (w < 0f || u + w > 1f) continue;
                float t = Vector3.Dot(e2, qv) * inv;
                if (t < 0f || t > best) continue;
                best = t; bestTri = i / 3; bu = u; bv = w;
            }
            if (bestTri < 0) return false;
            int i0 = tri[bestTri * 3], i1 = tri[bestTri * 3 + 1], i2 = tri[bestTri * 3 + 2];
            Vector3 wa = tr.TransformPoint(v[i0]), wb = tr.TransformPoint(v[i1]), wc = tr.TransformPoint(v[i2]);
            hit.m_Collider = c; hit.distance = best; hit.point = ray.origin + ray.direction * best; hit.triangleIndex = bestTri;
            hit.normal = Vector3.Cross(wb - wa, wc - wa).normalized;
            hit.barycentricCoordinate = new Vector3(1f - bu - bv, bu, bv);
            Vector2[] uv = mesh.uv;
            if (uv.Length == v.Length) hit.textureCoord = uv[i0] * (1f - bu - bv) + uv[i1] * bu + uv[i2] * bv;
            Vector2[] uv2 = mesh.uv2;
            if (uv2.Length == v.Length) hit.textureCoord2 = uv2[i0] * (1f - bu - bv) + uv2[i1] * bu + uv2[i2] * bv;
            return true;
        }

        // ---------- queries ----------
        static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (c == null || !c.Live) return false;
            if (((1 << c.gameObject.layer) & layerMask) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) return false;
            return true;
        }

        static List<RaycastHit> CastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q, float inflate, Collider exclude)
        {
            Vector3 d = ray.direction;
            ray = new Ray(ray.origin, d.sqrMagnitude > 0f ? d.normalized : Vector3.forward);
            List<RaycastHit> hits = new List<RaycastHit>();
            Collider.s_All.RemoveAll(c => c == null);
            foreach (Collider c in Collider.s_All.ToArray())
            {
                if (c == exclude || !Accept(c, layerMask, q)) continue;
                if (exclude != null && (c.gameObject == exclude.gameObject || c.isTrigger || Ignored(exclude, c))) continue;
                RaycastHit h;
                if (c.RayTest(ray, maxDistance, inflate, out h)) hits.Add(h);
            }
            return hits;
        }

        internal static bool RaycastInternal(Ray ray, float maxDistance, int layerMask, Collider exclude, bool triggers, float inflate, out RaycastHit hit)
        {
            List<RaycastHit> all = CastAll(ray, maxDistance, layerMask, triggers ? QueryTriggerInteraction.Collide : QueryTriggerInteraction.Ignore, inflate, exclude);
            hit = new RaycastHit();
            if (all.Count == 0) return false;
            hit = all[0];
            foreach (RaycastHit h in all) if (h.distance < hit.distance) hit = h;
            return true;
        }

        static bool Closest(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q, float inflate, out RaycastHit hit)
        {
            List<RaycastHit> all = CastAll(ray, maxDistance, layerMask, q, inflate, null);
            hit = new RaycastHit();
            if (all.Count == 0) return false;
            hit = all[0];
            foreach (RaycastHit h in all) if (h.distance < hit.distance) hit = h;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { RaycastHit h; return Closest(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction, 0f, out h); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Closest(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction, 0f, out hitInfo); }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { RaycastHit h; return Closest(ray, maxDistance, layerMask, queryTriggerInteraction, 0f, out h); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Closest(ray, maxDistance, layerMask, queryTriggerInteraction, 0f, out hitInfo); }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return CastAll(ray, maxDistance, layerMask, queryTriggerInteraction, 0f, null).ToArray(); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction); }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> all = CastAll(ray, maxDistance, layerMask, queryTriggerInteraction, 0f, null);
            int n = Math.Min(all.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = all[i];
            return n;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { RaycastHit h; return Linecast(start, end, out h, layerMask, queryTriggerInteraction); }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { Vector3 d = end - start; return Closest(new Ray(start, d), d.magnitude, layerMask, queryTriggerInteraction, 0f, out hitInfo); }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Closest(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction, radius, out hitInfo); }
        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { RaycastHit h; return Closest(ray, maxDistance, layerMask, queryTriggerInteraction, radius, out h); }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return Closest(ray, maxDistance, layerMask, queryTriggerInteraction, radius, out hitInfo); }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return CastAll(ray, maxDistance, layerMask, queryTriggerInteraction, radius, null).ToArray(); }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> r = new List<Collider>();
            Collider.s_All.RemoveAll(c => c == null);
            foreach (Collider c in Collider.s_All.ToArray())
                if (Accept(c, layerMask, queryTriggerInteraction) && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) r.Add(c);
            return r.ToArray();
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { return OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0; }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Bounds q = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++) q.Encapsulate(center + orientation * new Vector3((i & 1) != 0 ? halfExtents.x : -halfExtents.x, (i & 2) != 0 ? halfExtents.y : -halfExtents.y, (i & 4) != 0 ? halfExtents.z : -halfExtents.z));
            List<Collider> r = new List<Collider>();
            // Compares the axis-aligned box around the rotated query box with each collider's
            // bounds, so it can return colliders whose real shapes do not touch the box, unlike
            // Unity's exact test.
            foreach (Collider c in Collider.s_All.ToArray()) if (Accept(c, layerMask, queryTriggerInteraction) && q.Intersects(c.bounds)) r.Add(c);
            return r.ToArray();
        }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default(Quaternion), int layerMask = DefaultRaycastLayers)
        { return OverlapBox(center, halfExtents, orientation == default(Quaternion) ? Quaternion.identity : orientation, layerMask).Length > 0; }
    }
}
