// Stand-in for the Unity engine (not the engine): a plain physics step for boxes, made only so that
// thrown dice fall, bounce off the walls and floor, settle flat on a face and fall asleep; trigger
// overlaps; raycasts against boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Impulse }

    public class Rigidbody : Component
    {
        const float MaxAngularVelocity = 7f;
        [SerializeField] bool kinematic;
        internal Vector3 angularVelocity;
        internal Vector3 linearVelocity;
        internal bool sleeping;
        internal float restTime;
        internal HashSet<Collider> contacts = new HashSet<Collider>();

        /// <summary>
        /// Turning it off wakes the body; a kinematic body keeps no velocity.
        /// </summary>
        public bool isKinematic
        {
            get { return kinematic; }
            set
            {
                kinematic = value;
                if (value)
                {
                    linearVelocity = angularVelocity = Vector3.zero;
                }
                else
                {
                    WakeUp();
                }
            }
        }

        public Vector3 velocity
        {
            get { return linearVelocity; }
            set { linearVelocity = value; WakeUp(); }
        }

        public Vector3 position { get { return transform.position; } }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            linearVelocity += force;
            WakeUp();
        }

        /// <summary>
        /// A unit mass with the inertia of a cube as big as its box (size²/6); the spin is capped
        /// as in Unity.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            Vector3 box = GetComponent<BoxCollider>().size;
            float size = (box.x + box.y + box.z) / 3;
            angularVelocity += torque * (6f / (size * size));
            if (angularVelocity.magnitude > MaxAngularVelocity)
            {
                angularVelocity = angularVelocity.normalized * MaxAngularVelocity;
            }
            WakeUp();
        }

        public bool IsSleeping() { return sleeping; }

        internal void WakeUp()
        {
            sleeping = false;
            restTime = 0;
        }
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;

        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Half the size of the world-axis box around the turned shape.
        /// </summary>
        internal virtual Vector3 extents { get { return Vector3.zero; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal override Vector3 extents
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 a = r * new Vector3(size.x / 2, 0, 0);
                Vector3 b = r * new Vector3(0, size.y / 2, 0);
                Vector3 c = r * new Vector3(0, 0, size.z / 2);
                return new Vector3(Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x), Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y), Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z));
            }
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override Vector3 extents { get { return new Vector3(radius, radius, radius); } }
    }

    /// <summary>
    /// Sent with OnCollisionEnter; the scripts read nothing from it.
    /// </summary>
    public class Collision { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public struct LayerMask
    {
        int mask;
        public static implicit operator int(LayerMask layerMask) { return layerMask.mask; }
        public static implicit operator LayerMask(int value) { return new LayerMask { mask = value }; }
    }

    public static class Physics
    {
        const float Gravity = -9.81f;
        const float Bounce = 0.3f;
        const float Friction = 0.1f;
        const float SpinDamping = 0.02f;
        const float RestSpeed = 0.5f;
        const float RestSpin = 1f;
        const float TimeToSleep = 0.2f;
        // A body is pushed this far clear of what it touches at its sides, so that a die's sensors
        // touch only what it rests on.
        const float Skin = 0.05f;

        static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Finds the nearest non-trigger box along the ray whose object's layer is in the mask.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (var box in Colliders().OfType<BoxCollider>().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Quaternion toLocal = Quaternion.Inverse(box.transform.rotation);
                Vector3 origin = toLocal * (ray.origin - box.transform.position);
                Vector3 direction = toLocal * ray.direction;
                float enter = 0f;
                float exit = nearest;
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    float half = box.size[axis] / 2;
                    if (Math.Abs(direction[axis]) < 1e-6f)
                    {
                        exit = Math.Abs(origin[axis]) <= half ? exit : -1f;
                        continue;
                    }
                    float t1 = (-half - origin[axis]) / direction[axis];
                    float t2 = (half - origin[axis]) / direction[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter <= exit && enter < nearest)
                {
                    nearest = enter;
                    hitInfo = new RaycastHit { collider = box };
                }
            }
            return hitInfo.collider != null;
        }

        static Collider[] Colliders()
        {
            return Host.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<Collider>().Where(c => c.enabled).ToArray();
        }

        /// <summary>
        /// One fixed step: moves the awake bodies, pushes them out of what they hit, then sends the
        /// trigger messages of overlaps that begin.
        /// </summary>
        internal static void Simulate(float dt)
        {
            Collider[] colliders = Colliders();
            // Looked up once a step: each collider's body, or null for a static collider.
            var bodyOf = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            // A body is a Rigidbody with its box on the same object.
            foreach (var own in colliders.OfType<BoxCollider>().Where(c => !c.isTrigger && c.GetComponent<Rigidbody>() != null))
            {
                var body = own.GetComponent<Rigidbody>();
                if (body.isKinematic)
                {
                    body.contacts.Clear();
                }
                else if (!body.sleeping)
                {
                    Move(body, own, colliders, bodyOf, dt);
                }
            }

            var pairs = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i];
                    Collider b = colliders[j];
                    if ((!a.isTrigger && !b.isTrigger) || !a.enabled || !b.enabled)
                    {
                        continue;
                    }
                    Rigidbody bodyA = bodyOf[a];
                    Rigidbody bodyB = bodyOf[b];
                    if ((bodyA == null && bodyB == null) || bodyA == bodyB || !Overlap(a, b))
                    {
                        continue;
                    }
                    pairs.Add((a, b));
                    if (!triggerPairs.Contains((a, b)) && !triggerPairs.Contains((b, a)))
                    {
                        Host.SendToObject(a.gameObject, "OnTriggerEnter", b);
                        Host.SendToObject(b.gameObject, "OnTriggerEnter", a);
                    }
                }
            }
            triggerPairs = pairs;
        }

        static void Move(Rigidbody body, BoxCollider own, Collider[] colliders, Dictionary<Collider, Rigidbody> bodyOf, float dt)
        {
            Transform t = body.transform;
            Vector3 velocity = body.velocity + new Vector3(0, Gravity * dt, 0);
            Vector3 spin = body.angularVelocity;
            t.position += velocity * dt;
            if (spin.magnitude > 0)
            {
                t.rotation = Quaternion.AngleAxis(spin.magnitude * dt * 180f / (float)Math.PI, spin) * t.rotation;
            }

            bool grounded = false;
            var contacts = new HashSet<Collider>();
            // Static colliders come last, so that no other body leaves this one inside them.
            foreach (var other in colliders.Where(c => !c.isTrigger && bodyOf[c] != body).OrderBy(c => bodyOf[c] == null))
            {
                Vector3 delta = other.transform.position - own.transform.position;
                Vector3 reach = own.extents + other.extents;
                int axis = -1;
                float depth = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float overlap = reach[i] - Math.Abs(delta[i]);
                    if (overlap <= 0)
                    {
                        axis = -1;
                        break;
                    }
                    if (overlap < depth)
                    {
                        axis = i;
                        depth = overlap;
                    }
                }
                if (axis < 0)
                {
                    continue;
                }
                if (axis == 1 && bodyOf[other] != null && (Math.Abs(delta.x) > other.extents.x || Math.Abs(delta.z) > other.extents.z))
                {
                    // A body rests on another only with its centre above it; else it slides off.
                    axis = reach.x - Math.Abs(delta.x) < reach.z - Math.Abs(delta.z) ? 0 : 2;
                    depth = reach[axis] - Math.Abs(delta[axis]);
                }
                // Pushed out along the axis of least overlap; the velocity into the surface is
                // reversed and damped, and the rest is slowed by friction.
                float side = delta[axis] > 0 ? -1f : 1f;
                var normal = new Vector3(axis == 0 ? side : 0, axis == 1 ? side : 0, axis == 2 ? side : 0);
                t.position += normal * (depth + (axis != 1 ? Skin : 0f));
                float into = Vector3.Dot(velocity, normal);
                Vector3 along = velocity - normal * into;
                velocity = along * (1 - Friction) + normal * (into < 0 ? -into * Bounce : into);
                // Friction at the contact point turns the body over in the direction it slides.
                spin = spin * (1 - SpinDamping) + Vector3.Cross(normal, along) * (3 * Friction);
                grounded |= normal.y > 0;
                contacts.Add(other);
                if (!body.contacts.Contains(other))
                {
                    Host.SendToObject(other.gameObject, "OnCollisionEnter", new Collision());
                    Host.SendToObject(body.gameObject, "OnCollisionEnter", new Collision());
                }
            }
            body.contacts = contacts;
            body.linearVelocity = velocity;
            body.angularVelocity = spin;

            if (grounded && velocity.magnitude < RestSpeed && spin.magnitude < RestSpin)
            {
                Settle(body, own);
            }
            else
            {
                body.restTime = 0;
            }
        }

        /// <summary>
        /// Turns a resting body so that its local axis nearest to world up points straight up,
        /// standing on the same surface, and lets it sleep once it has rested a while.
        /// </summary>
        static void Settle(Rigidbody body, BoxCollider box)
        {
            Transform t = body.transform;
            float bottom = t.position.y - box.extents.y;
            Vector3 upmost = Vector3.up;
            float best = -2f;
            foreach (var axis in new[] { new Vector3(1, 0, 0), Vector3.up, new Vector3(0, 0, 1) })
            {
                foreach (float sign in new[] { 1f, -1f })
                {
                    Vector3 world = t.rotation * (axis * sign);
                    if (world.y > best)
                    {
                        best = world.y;
                        upmost = world;
                    }
                }
            }
            Vector3 turnAxis = Vector3.Cross(upmost, Vector3.up);
            if (turnAxis.magnitude > 1e-6f)
            {
                float angle = (float)(Math.Acos(Math.Clamp(best, -1f, 1f)) * 180 / Math.PI);
                t.rotation = Quaternion.AngleAxis(angle, turnAxis) * t.rotation;
            }
            t.position += new Vector3(0, bottom - (t.position.y - box.extents.y), 0);
            body.linearVelocity = body.angularVelocity = Vector3.zero;
            body.restTime += Host.FrameTime;
            body.sleeping = body.restTime >= TimeToSleep;
        }

        /// <summary>
        /// A box is taken as the world-axis box around its turned shape, as for contacts, so that a
        /// die's sensor touches what the die rests on.
        /// </summary>
        static bool Overlap(Collider a, Collider b)
        {
            if (b is SphereCollider && !(a is SphereCollider))
            {
                (a, b) = (b, a);
            }
            if (a is SphereCollider sphere)
            {
                Vector3 local = sphere.transform.position - b.transform.position;
                Vector3 half = b.extents;
                var nearest = new Vector3(Math.Clamp(local.x, -half.x, half.x), Math.Clamp(local.y, -half.y, half.y), Math.Clamp(local.z, -half.z, half.z));
                return b is SphereCollider ? local.magnitude < sphere.radius + half.x : Vector3.Distance(local, nearest) < sphere.radius;
            }
            Vector3 delta = a.transform.position - b.transform.position;
            Vector3 reach = a.extents + b.extents;
            return Math.Abs(delta.x) < reach.x && Math.Abs(delta.y) < reach.y && Math.Abs(delta.z) < reach.z;
        }
    }
}
