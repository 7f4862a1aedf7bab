// Stand-in for Unity's colliders: each is a world-space axis-aligned box; WheelCollider is a suspended ray down.
namespace UnityEngine
{
    public struct JointSpring
    {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        // World box and body, refreshed by Physics for each query and step.
        [System.NonSerialized] internal Vector3 min, max;
        [System.NonSerialized] internal Rigidbody body;

        public Collider()
        {
            Physics.colliders.Add(this);
        }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal virtual void LocalBox(out Vector3 center, out Vector3 half)
        {
            center = Vector3.zero;
            half = new Vector3(0.5f, 0.5f, 0.5f);
        }

        // The axis-aligned world box around the rotated, scaled local box.
        internal void RefreshBox()
        {
            Vector3 c, h;
            LocalBox(out c, out h);
            Transform t = transform;
            Vector3 wc = t.TransformPoint(c);
            Vector3 ax = t.TransformPoint(c + new Vector3(h.x, 0, 0)) - wc;
            Vector3 ay = t.TransformPoint(c + new Vector3(0, h.y, 0)) - wc;
            Vector3 az = t.TransformPoint(c + new Vector3(0, 0, h.z)) - wc;
            Vector3 e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            min = wc - e;
            max = wc + e;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 half)
        {
            c = center;
            half = size * 0.5f;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override void LocalBox(out Vector3 c, out Vector3 half)
        {
            c = center;
            half = new Vector3(radius, radius, radius);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        public int direction = 1;

        internal override void LocalBox(out Vector3 c, out Vector3 half)
        {
            c = center;
            float h = Mathf.Max(radius, height * 0.5f);
            half = new Vector3(direction == 0 ? h : radius, direction == 1 ? h : radius, direction == 2 ? h : radius);
        }
    }

    /// <summary>
    /// With no LocalBox override, a mesh collider here is the unit box around its transform,
    /// whatever sharedMesh holds; Unity collides with the mesh itself.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
    }

    public class WheelCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public float forceAppPointDistance;
        public float wheelDampingRate = 0.25f;
        public JointSpring suspensionSpring = new JointSpring { spring = 35000, damper = 4500, targetPosition = 0.5f };
        [System.NonSerialized] public float motorTorque;
        [System.NonSerialized] public float brakeTorque;
        [System.NonSerialized] public float steerAngle;
        [System.NonSerialized] float crtRpm, spinAngle, suspLength = -1;
        [System.NonSerialized] bool grounded;

        public float rpm { get { return crtRpm; } }
        public bool isGrounded { get { return grounded; } }

        // The body's mass shared among its enabled wheels.
        public float sprungMass
        {
            get
            {
                Rigidbody rb = attachedRigidbody;
                if (rb == null)
                    return 0;
                int n = 0;
                foreach (WheelCollider w in rb.GetComponentsInChildren<WheelCollider>())
                    if (w.enabled)
                        n++;
                return rb.mass / Mathf.Max(n, 1);
            }
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            Transform t = transform;
            pos = t.TransformPoint(center) - t.up * (suspLength < 0 ? suspensionDistance : suspLength);
            quat = t.rotation * Quaternion.Euler(spinAngle, steerAngle, 0);
        }

        // One fixed step: a ray down; when grounded, the spring holds the body up and the tyre drives it.
        internal void Step(float dt)
        {
            Transform t = transform;
            Vector3 up = t.up;
            Vector3 origin = t.TransformPoint(center);
            RaycastHit hit;
            grounded = Physics.Cast(origin, -up, 0, suspensionDistance + radius, ~0, false, body, true, out hit);
            suspLength = grounded ? hit.distance - radius : suspensionDistance;
            Rigidbody rb = body;
            if (grounded && rb != null && rb.Dynamic)
            {
                float compression = suspensionDistance - suspLength;
                Vector3 v = rb.GetPointVelocity(hit.point);
                float load = Mathf.Max(0, suspensionSpring.spring * compression - suspensionSpring.damper * Vector3.Dot(v, up));
                rb.AddForceAtPosition(up * load, origin);

                Vector3 n = hit.normal;
                Vector3 fwd = Quaternion.AngleAxis(steerAngle, up) * t.forward;
                fwd = (fwd - n * Vector3.Dot(fwd, n)).normalized;
                Vector3 side = Vector3.Cross(n, fwd);
                float vf = Vector3.Dot(v, fwd), vs = Vector3.Dot(v, side);
                float m = sprungMass;
                // The grip ignores friction curves: braking stops at most the forward speed in one
                // step, the sideways force cancels half the side slip per step, and their sum is
                // capped at the suspension load, so the friction coefficient is 1. Unity uses
                // forwardFriction and sidewaysFriction instead.
                float fx = motorTorque / radius - Mathf.Sign(vf) * Mathf.Min(brakeTorque / radius, Mathf.Abs(vf) * m / dt);
                float fy = -0.5f * vs * m / dt;
                float f = Mathf.Sqrt(fx * fx + fy * fy);
                if (f > load)
                {
                    fx *= load / f;
                    fy *= load / f;
                }
                rb.AddForceAtPosition(fwd * fx + side * fy, hit.point + up * forceAppPointDistance);
                // The rpm follows only the ground speed and keeps its last value in the air, while
                // Unity spins the wheel by its torques and damping.
                crtRpm = vf / (2 * Mathf.PI * radius) * 60;
            }
            spinAngle = (spinAngle + crtRpm * 6 * dt) % 360;
        }
    }
}
