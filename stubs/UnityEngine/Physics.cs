// Stand-in for the game engine's physics, written for this project from its callers. There is no solver:
// bodies move by their velocities, box colliders report overlaps as trigger and collision messages, and
// wheels on the road (y = 0) hold their body level in place of the suspension.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    [Flags]
    public enum RigidbodyConstraints {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112
    }

    /// <summary>
    /// Only Continuous exists here, so a new body's mode is Continuous; in Unity the default is
    /// Discrete.
    /// </summary>
    public enum CollisionDetectionMode {
        Continuous
    }

    public class Rigidbody : Component {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;

        public bool freezeRotation {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        }

        public Vector3 position {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }
    }

    public class Collider : Component {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody {
            get {
                for (Transform t = transform; t != null; t = t.parent) {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) {
                        return body;
                    }
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal Bounds WorldBounds() {
            Bounds bounds = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++) {
                Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                bounds.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size, corner)));
            }
            return bounds;
        }
    }

    public struct JointSpring {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct WheelHit {
        public float sidewaysSlip;
    }

    public class WheelCollider : Collider {
        public float radius = 0.5f;
        public Vector3 center;
        public JointSpring suspensionSpring;

        /// <summary>
        /// Only the suspension-free plane y = 0 counts as ground and only sidewaysSlip is filled,
        /// as sideways speed over speed (at least 1): velocity (3, 0, 4) with right (1, 0, 0) gives
        /// 3 / 5 = 0.6, unlike Unity's tyre-model slip.
        /// </summary>
        public bool GetGroundHit(out WheelHit hit) {
            hit = new WheelHit();
            if (transform.TransformPoint(center).y > radius + 0.001f) {
                return false;
            }
            Rigidbody body = attachedRigidbody;
            Vector3 v = body == null ? Vector3.zero : body.velocity;
            hit.sidewaysSlip = Vector3.Dot(v, transform.right) / Mathf.Max(1f, v.magnitude);
            return true;
        }
    }

    public class Collision {
        public GameObject gameObject;
        public Collider collider;
        public Vector3 impulse;
    }

    public struct RaycastHit {
        public Collider collider;
    }

    public struct LayerMask {
        static readonly string[] names = new string[32];

        /// <summary>
        /// Only these three layers have names, so NameToLayer("Default") gives -1 and
        /// LayerToName(0) gives an empty string, where Unity gives 0 and "Default".
        /// </summary>
        static LayerMask() {
            names[8] = "Player";
            names[9] = "Invincible";
            names[13] = "CullFarAway";
        }

        public static int NameToLayer(string layerName) {
            return Array.IndexOf(names, layerName);
        }

        public static string LayerToName(int layer) {
            return layer >= 0 && layer < 32 ? names[layer] ?? string.Empty : string.Empty;
        }
    }

    public static class Physics {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        internal static Dictionary<(Object, Object), (Collider a, Collider b, bool trigger)> pairs = new Dictionary<(Object, Object), (Collider, Collider, bool)>();

        /// <summary>
        /// Only enabled box colliders on active objects are tested, triggers included, against
        /// their axis-aligned world bounds, so a rotated box is hit over a larger area than in
        /// Unity, which tests every collider type against its true shape.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hit) {
            hit = new RaycastHit();
            float best = float.MaxValue;
            foreach (BoxCollider box in Boxes()) {
                Bounds b = box.WorldBounds();
                float near = 0f;
                float far = float.MaxValue;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++) {
                    float o = axis == 0 ? ray.origin.x : axis == 1 ? ray.origin.y : ray.origin.z;
                    float d = axis == 0 ? ray.direction.x : axis == 1 ? ray.direction.y : ray.direction.z;
                    float min = axis == 0 ? b.min.x : axis == 1 ? b.min.y : b.min.z;
                    float max = axis == 0 ? b.max.x : axis == 1 ? b.max.y : b.max.z;
                    if (Mathf.Abs(d) < 1e-8f) {
                        miss = o < min || o > max;
                        continue;
                    }
                    float t1 = (min - o) / d;
                    float t2 = (max - o) / d;
                    near = Mathf.Max(near, Mathf.Min(t1, t2));
                    far = Mathf.Min(far, Mathf.Max(t1, t2));
                    miss = near > far;
                }
                if (!miss && near < best) {
                    best = near;
                    hit = new RaycastHit { collider = box };
                }
            }
            return hit.collider != null;
        }

        static List<BoxCollider> Boxes() {
            return Engine.LiveObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<BoxCollider>()).Where(b => b.enabled).ToList();
        }

        /// <summary>
        /// Gravity and mass never move a body here, whatever useGravity says; Unity accelerates
        /// bodies that use gravity by Physics.gravity.
        /// </summary>
        internal static void Step(float dt) {
            List<Rigidbody> bodies = Engine.LiveObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Rigidbody>()).ToList();
            foreach (Rigidbody body in bodies) {
                body.velocity = body.velocity * Mathf.Max(0f, 1f - body.drag * dt);
                body.angularVelocity = body.angularVelocity * Mathf.Max(0f, 1f - body.angularDrag * dt);
                RigidbodyConstraints c = body.constraints;
                Vector3 v = body.velocity;
                Vector3 w = body.angularVelocity;
                if (body.GetComponentsInChildren<WheelCollider>().Any(wheel => wheel.enabled && wheel.GetGroundHit(out WheelHit hit))) {
                    w = new Vector3(0f, w.y, 0f);
                }
                v = new Vector3(Has(c, RigidbodyConstraints.FreezePositionX) ? 0f : v.x, Has(c, RigidbodyConstraints.FreezePositionY) ? 0f : v.y, Has(c, RigidbodyConstraints.FreezePositionZ) ? 0f : v.z);
                w = new Vector3(Has(c, RigidbodyConstraints.FreezeRotationX) ? 0f : w.x, Has(c, RigidbodyConstraints.FreezeRotationY) ? 0f : w.y, Has(c, RigidbodyConstraints.FreezeRotationZ) ? 0f : w.z);
                body.angularVelocity = w;
                body.transform.position = body.transform.position + v * dt;
                if (w.magnitude > 0f) {
                    body.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * body.transform.rotation;
                }
            }
            Overlaps();
        }

        static bool Has(RigidbodyConstraints c, RigidbodyConstraints flag) {
            return (c & flag) == flag;
        }

        static void Overlaps() {
            List<BoxCollider> boxes = Boxes();
            List<Bounds> bounds = boxes.Select(b => b.WorldBounds()).ToList();
            List<Rigidbody> owners = boxes.Select(b => b.attachedRigidbody).ToList();
            Dictionary<(Object, Object), (Collider a, Collider b, bool trigger)> current = new Dictionary<(Object, Object), (Collider, Collider, bool)>();
            for (int i = 0; i < boxes.Count; i++) {
                for (int j = i + 1; j < boxes.Count; j++) {
                    BoxCollider a = boxes[i];
                    BoxCollider b = boxes[j];
                    Rigidbody ra = owners[i];
                    Rigidbody rb = owners[j];
                    if (a.gameObject == b.gameObject || (ra == null && rb == null) || (ra != null && ra == rb) || !bounds[i].Intersects(bounds[j])) {
                        continue;
                    }
                    bool trigger = a.isTrigger || b.isTrigger;
                    (Object, Object) key = trigger ? ((Object)a, (Object)b) : ((Object)ra ?? a, (Object)rb ?? b);
                    if (!current.ContainsKey(key) && !current.ContainsKey((key.Item2, key.Item1))) {
                        current[key] = (a, b, trigger);
                    }
                }
            }
            Dictionary<(Object, Object), (Collider a, Collider b, bool trigger)> previous = pairs;
            pairs = current;
            foreach (KeyValuePair<(Object, Object), (Collider a, Collider b, bool trigger)> pair in current) {
                bool stays = previous.ContainsKey(pair.Key);
                // Triggers get enter and exit messages but never OnTriggerStay, which Unity sends
                // on each physics step while they overlap.
                if (pair.Value.trigger) {
                    if (!stays) {
                        Trigger("OnTriggerEnter", pair.Value.a, pair.Value.b);
                    }
                } else {
                    Collide(stays ? "OnCollisionStay" : "OnCollisionEnter", pair.Value.a, pair.Value.b);
                }
            }
            foreach (KeyValuePair<(Object, Object), (Collider a, Collider b, bool trigger)> pair in previous) {
                if (current.ContainsKey(pair.Key) || pair.Value.a == null || pair.Value.b == null) {
                    continue;
                }
                if (pair.Value.trigger) {
                    Trigger("OnTriggerExit", pair.Value.a, pair.Value.b);
                } else {
                    Collide("OnCollisionExit", pair.Value.a, pair.Value.b);
                }
            }
        }

        static void Trigger(string message, Collider a, Collider b) {
            Send(a, message, b);
            Send(b, message, a);
        }

        static void Send(Collider to, string message, Collider other) {
            Engine.SendMessage(to.gameObject, message, other);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) {
                Engine.SendMessage(body.gameObject, message, other);
            }
        }

        static void Collide(string message, Collider a, Collider b) {
            Rigidbody ra = a.attachedRigidbody;
            Rigidbody rb = b.attachedRigidbody;
            Vector3 relative = (ra == null ? Vector3.zero : ra.velocity) - (rb == null ? Vector3.zero : rb.velocity);
            // The impulse is the relative velocity times the reduced mass of the two bodies, not
            // the impulse a solver applied as in Unity.
            float mass = ra == null ? rb.mass : rb == null ? ra.mass : ra.mass * rb.mass / (ra.mass + rb.mass);
            Engine.SendMessage(ra == null ? a.gameObject : ra.gameObject, message, new Collision { gameObject = b.gameObject, collider = b, impulse = relative * mass });
            Engine.SendMessage(rb == null ? b.gameObject : rb.gameObject, message, new Collision { gameObject = a.gameObject, collider = a, impulse = relative * -mass });
        }
    }
}
