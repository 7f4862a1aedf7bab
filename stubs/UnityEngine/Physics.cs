// Stand-in for Unity's Physics: queries over colliders as world boxes, and the fixed step (bodies, wheels, joints, contacts).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
    }

    public class Collision
    {
        public ContactPoint[] contacts;
        public Vector3 relativeVelocity;
    }

    public static class Physics
    {
        const float Friction = 0.6f;

        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static List<Rigidbody> bodies = new List<Rigidbody>();
        internal static List<Collider> colliders = new List<Collider>();
        internal static List<Joint> joints = new List<Joint>();
        static List<Collider> live = new List<Collider>();
        static HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();     // the project's layer collision matrix
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
                                   int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0, maxDistance, layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore, null, false, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5,
                                   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
                                      int layerMask = -5, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore, null, false, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            List<Collider> found = new List<Collider>();
            // Distance is measured to the collider's world box, not its shape, so a sphere
            // collider counts as hit where only a corner of its box is reached; Unity measures the
            // real shape.
            foreach (Collider c in Query(layerMask, true))
                if (SqrDistance(c, position) < radius * radius)
                    found.Add(c);
            return found.ToArray();
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = -5)
        {
            foreach (Collider c in Query(layerMask, true))
                for (int i = 0; i <= 8; i++)
                    if (SqrDistance(c, Vector3.Lerp(start, end, i / 8f)) < radius * radius)
                        return true;
            return false;
        }

        /// <summary>
        /// There is no ignore flag, so a pair stays ignored until Reset clears the set; Unity's
        /// IgnoreCollision takes a third argument that can turn collisions back on.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            ignored.Add((collider1, collider2));
            ignored.Add((collider2, collider1));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredLayers.Add((layer1, layer2));
                ignoredLayers.Add((layer2, layer1));
            }
            else
                ignoredLayers.RemoveWhere(p => p == (layer1, layer2) || p == (layer2, layer1));
        }

        internal static void Reset()
        {
            gravity = new Vector3(0, -9.81f, 0);
            bodies.Clear();
            colliders.Clear();
            joints.Clear();
            live.Clear();
            ignored.Clear();
            touching.Clear();
        }

        // One fixed step: wheels, then bodies, then joints, then push-out of overlaps and the collision messages.
        internal static void Step(float dt)
        {
            bodies.RemoveAll(b => b == null);
            joints.RemoveAll(j => j == null);
            Refresh(true);
            foreach (Rigidbody b in bodies)
                b.autoSize = Vector3.zero;
            foreach (Collider c in live)
                if (c.body != null && !(c is WheelCollider))
                    c.body.autoSize = Max(c.body.autoSize, c.max - c.min);
            foreach (Collider c in live)
                if (c is WheelCollider)
                    ((WheelCollider)c).Step(dt);
            List<Rigidbody> moving = bodies.FindAll(b => b.gameObject.activeInHierarchy && b.Integrate(dt));
            moving.Sort((a, b) => a.Depth - b.Depth);
            foreach (Rigidbody b in moving)
            {
                b.transform.rotation = b.nextRot;
                b.transform.position = b.nextPos;
            }
            foreach (Joint j in joints)
                j.Step(dt);
            foreach (Collider c in live)
                c.RefreshBox();
            foreach (Rigidbody b in bodies)
                b.stepShift = Vector3.zero;
            Contacts();
        }

        // Keeps the usable colliders (alive, enabled, active) with their world boxes (and bodies, for the step).
        static void Refresh(bool withBodies)
        {
            colliders.RemoveAll(c => c == null);
            live.Clear();
            foreach (Collider c in colliders)
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy)
                    continue;
                live.Add(c);
                c.RefreshBox();
                if (withBodies)
                    c.body = c.attachedRigidbody;
            }
        }

        static IEnumerable<Collider> Query(int layerMask, bool triggers)
        {
            Refresh(false);
            foreach (Collider c in live)
                if (!(c is WheelCollider) && (triggers || !c.isTrigger) && (layerMask & (1 << c.gameObject.layer)) != 0)
                    yield return c;
        }

        // A ray (or a sphere, radius > 0) against the boxes; the nearest hit whose box does not hold the origin.
        internal static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool triggers,
                                  Rigidbody skipBody, bool inStep, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = maxDistance;
            Vector3 r = new Vector3(radius, radius, radius);
            foreach (Collider c in inStep ? FromStep(skipBody, triggers) : Query(layerMask, triggers))
            {
                // The sphere is swept as the collider's box grown by radius on every side, so near
                // the box's corners it hits earlier than a real sphere would; Unity sweeps a true
                // sphere against the true shape.
                Vector3 min = c.min - r, max = c.max + r;
                float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3 && tNear <= tFar; i++)
                {
                    float o = Get(origin, i), di = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                    if (di == 0)
                    {
                        if (o < lo || o > hi)
                            tNear = float.PositiveInfinity;
                        continue;
                    }
                    float t0 = (lo - o) / di, t1 = (hi - o) / di;
                    if (t0 > t1)
                    {
                        float s = t0; t0 = t1; t1 = s;
                    }
                    if (t0 > tNear)
                    {
                        tNear = t0;
                        axis = i;
                    }
                    tFar = Mathf.Min(tFar, t1);
                }
                if (tNear <= tFar && tNear >= 0 && tNear <= best)
                {
                    best = tNear;
                    hitInfo.normal = Axis(axis, -Mathf.Sign(Get(d, axis)));
                    hitInfo.point = origin + d * tNear - hitInfo.normal * radius;
                    hitInfo.distance = tNear;
                    hitInfo.collider = c;
                }
            }
            return hitInfo.collider != null;
        }

        static IEnumerable<Collider> FromStep(Rigidbody skipBody, bool triggers)
        {
            foreach (Collider c in live)
                if (!(c is WheelCollider) && (triggers || !c.isTrigger) && (skipBody == null || c.body != skipBody))
                    yield return c;
        }

        // Pushes dynamic bodies out of what they overlap (least-penetration axis), takes away their velocity into it,
        // and sends OnCollisionEnter (first step of contact) or OnCollisionStay to both sides.
        static void Contacts()
        {
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            List<(Collider, Collider, Vector3, Vector3, Vector3)> events = new List<(Collider, Collider, Vector3, Vector3, Vector3)>();
            for (int i = 0; i < live.Count; i++)
            {
                Collider a = live[i];
                Rigidbody ra = a.body;
                bool dynA = ra != null && ra.Dynamic;
                if (!dynA || !Solid(a))
                    continue;
                for (int j = 0; j < live.Count; j++)
                {
                    Collider b = live[j];
                    Rigidbody rb = b.body;
                    bool dynB = rb != null && rb.Dynamic;
                    if ((dynB && j < i) || ra == rb || !Solid(b) || ignored.Contains((a, b)) || CarriedBy(rb, ra)
                        || ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer)))
                        continue;
                    Vector3 aMin = a.min + ra.stepShift, aMax = a.max + ra.stepShift;
                    Vector3 bMin = b.min + (rb != null ? rb.stepShift : Vector3.zero), bMax = b.max + (rb != null ? rb.stepShift : Vector3.zero);
                    float depth = float.PositiveInfinity;
                    int axis = 0;
                    for (int k = 0; k < 3; k++)
                    {
                        float o = Mathf.Min(Get(aMax, k), Get(bMax, k)) - Mathf.Max(Get(aMin, k), Get(bMin, k));
                        if (o < depth)
                        {
                            depth = o;
                            axis = k;
                        }
                    }
                    if (depth <= 0)
                        continue;
                    // an upright capsule's rounded bottom rides up over an edge up to its radius high
                    CapsuleCollider capsule = (a as CapsuleCollider) ?? (b as CapsuleCollider);
                    float stepUp = capsule == a ? bMax.y - aMin.y : aMax.y - bMin.y;
                    if (capsule != null && capsule.direction == 1 && stepUp > 0f && stepUp <= capsule.radius)
                    {
                        depth = stepUp;
                        axis = 1;
                    }
                    // n points from b to a; a is moved along n, b against it, by their shares.
                    Vector3 n = Axis(axis, Get(aMin + aMax, axis) < Get(bMin + bMax, axis) ? -1 : 1);
                    float wa = dynB ? rb.mass / (ra.mass + rb.mass) : 1;
                    Vector3 va = ra.velocity, vb = dynB ? rb.velocity : Vector3.zero;
                    Vector3 rel = va - vb;
                    float vn = Vector3.Dot(rel, n);
                    Vector3 dv = Vector3.zero;
                    if (vn < 0)
                    {
                        Vector3 vt = rel - n * vn;
                        // There is one fixed friction coefficient for every pair and no bounce,
                        // while Unity takes both from the colliders' physic materials. The closing
                        // part of the velocity is removed and the sliding part is cut by up to 0.6
                        // times it. For example, rel (3,-2,0) against n (0,1,0) gives vn -2, vt
                        // (3,0,0) and dv (-1.2,2,0).
                        dv = -n * vn - vt.normalized * Mathf.Min(vt.magnitude, -Friction * vn);
                    }
                    ra.transform.position += n * depth * wa;
                    ra.stepShift += n * depth * wa;
                    ra.velocity += dv * wa;
                    if (dynB)
                    {
                        rb.transform.position -= n * depth * (1 - wa);
                        rb.stepShift -= n * depth * (1 - wa);
                        rb.velocity -= dv * (1 - wa);
                    }
                    now.Add((a, b));
                    // Each pair reports a single contact at the centre of the overlap of the two
                    // boxes; Unity can report several points on the real surfaces.
                    Vector3 point = (Max(aMin, bMin) + Min(aMax, bMax)) * 0.5f;
                    events.Add((a, b, point, n, rel));
                }
            }
            foreach (var (a, b, point, n, rel) in events)
            {
                string message = touching.Contains((a, b)) || touching.Contains((b, a)) ? "OnCollisionStay" : "OnCollisionEnter";
                Send(a, b, point, n, -rel, message);
                Send(b, a, point, -n, rel, message);
            }
            // Pairs that stop touching are only dropped from the set, so OnCollisionExit is never
            // sent, unlike Unity.
            touching = now;
        }

        static void Send(Collider self, Collider other, Vector3 point, Vector3 normal, Vector3 relativeVelocity, string message)
        {
            if (self == null)
                return;
            Collision collision = new Collision
            {
                contacts = new[] { new ContactPoint { point = point, normal = normal, thisCollider = self, otherCollider = other } },
                relativeVelocity = relativeVelocity
            };
            (self.body != null ? self.body.gameObject : self.gameObject).SendMessage(message, collision, SendMessageOptions.DontRequireReceiver);
        }

        // a kinematic body inside a dynamic one moves with it (a vehicle's proxy colliders): its boxes stand for parts
        // the body's hollow shape holds, which plain boxes can't show
        static bool CarriedBy(Rigidbody kinematic, Rigidbody body)
        {
            return kinematic != null && kinematic.isKinematic && kinematic.transform.parent != null
                && kinematic.transform.parent.GetComponentInParent<Rigidbody>() == body;
        }

        static bool Solid(Collider c)
        {
            // Excluding triggers here means no OnTriggerEnter, OnTriggerStay or OnTriggerExit is
            // ever sent, unlike Unity.
            return !c.isTrigger && !(c is WheelCollider) && (c.body == null || c.body.detectCollisions);
        }

        static float SqrDistance(Collider c, Vector3 p)
        {
            Vector3 q = Max(c.min, Min(c.max, p));
            return (q - p).sqrMagnitude;
        }

        static Vector3 Min(Vector3 a, Vector3 b)
        {
            return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
        }

        static Vector3 Max(Vector3 a, Vector3 b)
        {
            return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
        }

        static float Get(Vector3 v, int i)
        {
            return i == 0 ? v.x : i == 1 ? v.y : v.z;
        }

        static Vector3 Axis(int i, float sign)
        {
            return new Vector3(i == 0 ? sign : 0, i == 1 ? sign : 0, i == 2 ? sign : 0);
        }
    }
}
