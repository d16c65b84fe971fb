// Stand-in for the Unity engine's physics: axis-aligned BoxColliders (rotation ignored), Rigidbodies
// that fall, move and stand on solid boxes, OnTriggerEnter and OnCollisionEnter/Exit messages, and
// Physics.Raycast against the boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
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

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider == null ? null : collider.transform;
        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                // Rotation is ignored: the box keeps its own scaled extents, unlike Unity, whose
                // bounds enclose the rotated box along world axes.
                Vector3 scale = transform.lossyScale;
                Vector3 s = Vector3.Scale(size, scale);
                s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
                return new Bounds(transform.position + Vector3.Scale(center, scale), s);
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public float drag;
        public float mass = 1;
        [NonSerialized] public Vector3 velocity;

        [NonSerialized] internal Vector3 force, acceleration, impulse, velocityChange;
        [NonSerialized] internal bool hasTarget;
        [NonSerialized] internal Vector3 target;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void MovePosition(Vector3 position)
        {
            target = position;
            hasTarget = true;
        }

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: force += f; break;
                case ForceMode.Acceleration: acceleration += f; break;
                case ForceMode.Impulse: impulse += f; break;
                case ForceMode.VelocityChange: velocityChange += f; break;
            }
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) =>
            AddForce(new Vector3(x, y, z), mode);

        public void AddRelativeForce(Vector3 f, ForceMode mode = ForceMode.Force) =>
            AddForce(transform.rotation * f, mode);
    }

    public static partial class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        // A box moves up to a face it is within Skin of; boxes within Touch of each other are in
        // contact.
        const float Skin = 1e-3f;
        const float Touch = 1e-2f;

        static HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> _triggers = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            Engine.Resetting += () =>
            {
                gravity = new Vector3(0, -9.81f, 0);
                _contacts.Clear();
                _triggers.Clear();
            };
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            bool found = false;
            foreach (BoxCollider c in LiveColliders())
            {
                if (!RayBox(ray, c.bounds, out float t, out Vector3 normal) || t > maxDistance) continue;
                if (found && t >= hitInfo.distance) continue;
                found = true;
                hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = c };
            }
            return found;
        }

        static List<BoxCollider> LiveColliders() =>
            Engine.Objects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<BoxCollider>())
                .Where(c => c.enabled)
                .ToList();

        /// <summary>
        /// Distance at which the ray enters the box, and that face's normal; a ray that starts
        /// inside the box does not hit it.
        /// </summary>
        static bool RayBox(Ray ray, Bounds b, out float tEnter, out Vector3 normal)
        {
            tEnter = float.NegativeInfinity;
            normal = Vector3.zero;
            float tExit = float.PositiveInfinity;
            Vector3 min = b.min, max = b.max;
            for (int a = 0; a < 3; a++)
            {
                float o = ray.origin[a], d = ray.direction[a];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < min[a] || o > max[a]) return false;
                    continue;
                }
                float t1 = (min[a] - o) / d, t2 = (max[a] - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normal = Vector3.zero;
                    normal[a] = d > 0 ? -1 : 1;
                }
                tExit = Math.Min(tExit, t2);
            }
            return tEnter >= 0 && tEnter <= tExit;
        }

        static partial void Simulate(float dt)
        {
            if (dt <= 0) return;
            List<BoxCollider> colliders = LiveColliders();
            List<Rigidbody> bodies = Engine.Objects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<Rigidbody>()).ToList();

            foreach (Rigidbody body in bodies)
            {
                Move(body, dt, colliders);
            }

            var touching = new HashSet<(Collider, Collider)>();
            var overlapping = new HashSet<(Collider, Collider)>();
            foreach (Rigidbody body in bodies)
            {
                foreach (BoxCollider own in colliders.Where(c => Owns(body, c)))
                {
                    Bounds ob = own.bounds;
                    foreach (BoxCollider other in colliders.Where(c => !Owns(body, c)))
                    {
                        Bounds b = other.bounds;
                        if (own.isTrigger || other.isTrigger)
                        {
                            if (Overlap(ob, b, 0)) overlapping.Add(Key(own, other));
                        }
                        else if (!body.isKinematic && Overlap(ob, b, -Touch))
                        {
                            touching.Add(Key(own, other));
                        }
                    }
                }
            }

            // No OnCollisionStay is ever sent, unlike Unity, which sends it every step while the
            // contact lasts.
            var messages = new List<Action>();
            foreach (var (a, b) in touching.Where(k => !_contacts.Contains(k)))
            {
                messages.Add(() => SendBoth("OnCollisionEnter", a, b, true));
            }
            foreach (var (a, b) in _contacts.Where(k => !touching.Contains(k)))
            {
                // A pair whose box was destroyed, disabled or deactivated is dropped silently.
                if (colliders.Contains(a) && colliders.Contains(b))
                {
                    messages.Add(() => SendBoth("OnCollisionExit", a, b, true));
                }
            }
            // Only entering a trigger is reported; Unity also sends OnTriggerStay and
            // OnTriggerExit.
            foreach (var (a, b) in overlapping.Where(k => !_triggers.Contains(k)))
            {
                messages.Add(() => SendBoth("OnTriggerEnter", a, b, false));
            }
            _contacts = touching;
            _triggers = overlapping;
            foreach (Action send in messages)
            {
                send();
            }
        }

        static bool Owns(Rigidbody body, Collider c) => c.transform.IsChildOf(body.transform);

        static (Collider, Collider) Key(Collider a, Collider b) =>
            a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        /// <summary>
        /// True when the boxes overlap by more than margin on every axis (a negative margin counts
        /// boxes that are that close).
        /// </summary>
        static bool Overlap(Bounds a, Bounds b, float margin)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Min(amax[i], bmax[i]) - Math.Max(amin[i], bmin[i]) <= margin) return false;
            }
            return true;
        }

        static void SendBoth(string message, Collider a, Collider b, bool collision)
        {
            Send(message, a, b, collision);
            Send(message, b, a, collision);
        }

        /// <summary>
        /// Sends to the collider's object and, when it is another one, to its body's object.
        /// </summary>
        static void Send(string message, Collider to, Collider other, bool collision)
        {
            if (to == null || other == null) return;
            object arg = collision ? new Collision { collider = other } : (object)other;
            GameObject target = to.gameObject;
            target.SendMessage(message, arg);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != target)
            {
                body.gameObject.SendMessage(message, arg);
            }
        }

        static void Move(Rigidbody body, float dt, List<BoxCollider> colliders)
        {
            Vector3 pending = body.hasTarget ? body.target - body.position : Vector3.zero;
            body.hasTarget = false;
            Vector3 force = body.force, acceleration = body.acceleration;
            Vector3 impulse = body.impulse, velocityChange = body.velocityChange;
            body.force = body.acceleration = body.impulse = body.velocityChange = Vector3.zero;

            if (body.isKinematic)
            {
                body.position += pending;
                return;
            }

            float mass = body.mass > 0 ? body.mass : 1;
            Vector3 v = body.velocity;
            if (body.useGravity) v += gravity * dt;
            v += (force / mass + acceleration) * dt + impulse / mass + velocityChange;
            v *= 1f / (1f + body.drag * dt);

            Vector3 move = pending + v * dt;
            List<Bounds> own = colliders.Where(c => !c.isTrigger && Owns(body, c)).Select(c => c.bounds).ToList();
            List<Bounds> solid = colliders.Where(c => !c.isTrigger && !Owns(body, c)).Select(c => c.bounds).ToList();
            Vector3 offset = Vector3.zero;
            for (int a = 0; a < 3; a++)
            {
                float d = move[a];
                if (d == 0) continue;
                bool blocked = false;
                foreach (Bounds ob in own)
                {
                    Vector3 omin = ob.min + offset, omax = ob.max + offset;
                    foreach (Bounds b in solid)
                    {
                        if (!Across(omin, omax, b, a)) continue;
                        if (d > 0 && omax[a] <= b.min[a] + Skin && omax[a] + d > b.min[a])
                        {
                            d = b.min[a] - omax[a];
                            blocked = true;
                        }
                        else if (d < 0 && omin[a] >= b.max[a] - Skin && omin[a] + d < b.max[a])
                        {
                            d = b.max[a] - omin[a];
                            blocked = true;
                        }
                    }
                }
                offset[a] = d;
                if (blocked && v[a] * move[a] > 0) v[a] = 0;
            }
            body.velocity = v;
            body.position += offset;
        }

        /// <summary>
        /// True when the moving box overlaps the other on the two axes other than the one moved.
        /// </summary>
        static bool Across(Vector3 omin, Vector3 omax, Bounds b, int axis)
        {
            Vector3 bmin = b.min, bmax = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (i == axis) continue;
                if (Math.Min(omax[i], bmax[i]) - Math.Max(omin[i], bmin[i]) <= Skin) return false;
            }
            return true;
        }
    }
}
