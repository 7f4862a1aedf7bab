// Stand-in for Unity's Rigidbody: mass, velocities, forces and torques, integrated by Physics.Step.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1 }

    public class Rigidbody : Component
    {
        const float MaxAngularVelocity = 7f;

        public float mass = 1;
        public float drag = 0;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic = false;
        public bool detectCollisions = true;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 centerOfMass;
        public Quaternion inertiaTensorRotation = Quaternion.identity;
        [System.NonSerialized] public Vector3 velocity;
        [System.NonSerialized] public Vector3 angularVelocity;

        Vector3 inertia;
        bool inertiaSet;
        // Accumulated until the next step: linear/angular acceleration and velocity changes.
        [System.NonSerialized] Vector3 accel, dv, angAccel, dw;
        // Size of the body's colliders, for the inertia when none was set; push-out applied during this step.
        [System.NonSerialized] internal Vector3 autoSize;
        [System.NonSerialized] internal Vector3 stepShift, nextPos;
        [System.NonSerialized] internal Quaternion nextRot;

        public Rigidbody()
        {
            Physics.bodies.Add(this);
        }

        public Vector3 inertiaTensor
        {
            get
            {
                if (inertiaSet)
                    return inertia;
                Vector3 s = autoSize == Vector3.zero ? Vector3.one : autoSize;
                float k = mass / 12f;
                return new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
            }
            set { inertia = value; inertiaSet = true; }
        }

        internal Vector3 WorldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        internal bool Dynamic { get { return !isKinematic && gameObject.activeInHierarchy; } }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: accel += force / mass; break;
                case ForceMode.Acceleration: accel += force; break;
                case ForceMode.Impulse: dv += force / mass; break;
                default: dv += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: angAccel += InverseInertia(torque); break;
                case ForceMode.Acceleration: angAccel += torque; break;
                case ForceMode.Impulse: dw += InverseInertia(torque); break;
                default: dw += torque; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - WorldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - WorldCenterOfMass);
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        // 1 / the mass this body opposes to an impulse along the unit dir at point.
        internal float InverseMassAt(Vector3 point, Vector3 dir)
        {
            Vector3 r = point - WorldCenterOfMass;
            return 1f / mass + Vector3.Dot(Vector3.Cross(InverseInertia(Vector3.Cross(r, dir)), r), dir);
        }

        // At once: the impulse at point changes the velocity and the angular velocity.
        internal void ApplyImpulse(Vector3 impulse, Vector3 point)
        {
            velocity += impulse / mass;
            angularVelocity += InverseInertia(Vector3.Cross(point - WorldCenterOfMass, impulse));
        }

        // A world torque (or angular impulse) divided by the inertia about the body's own axes.
        internal Vector3 InverseInertia(Vector3 torque)
        {
            Vector3 t = transform.InverseTransformDirection(torque);
            Vector3 i = inertiaTensor;
            t = new Vector3(i.x > 0 ? t.x / i.x : 0, i.y > 0 ? t.y / i.y : 0, i.z > 0 ? t.z / i.z : 0);
            return transform.TransformDirection(t);
        }

        // One fixed step: gravity, forces, drag, then the next pose (turning about the centre of mass); false if kinematic.
        internal bool Integrate(float dt)
        {
            Vector3 acc = accel, dvel = dv, aacc = angAccel, dang = dw;
            accel = dv = angAccel = dw = Vector3.zero;
            if (isKinematic)
                return false;
            velocity += (acc + (useGravity ? Physics.gravity : Vector3.zero)) * dt + dvel;
            velocity *= 1f / (1f + drag * dt);
            angularVelocity += aacc * dt + dang;
            angularVelocity *= 1f / (1f + angularDrag * dt);
            float w = angularVelocity.magnitude;
            if (w > MaxAngularVelocity)
            {
                angularVelocity *= MaxAngularVelocity / w;
                w = MaxAngularVelocity;
            }
            Quaternion turn = w > 0 ? Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) : Quaternion.identity;
            Vector3 com = WorldCenterOfMass;
            nextRot = turn * transform.rotation;
            nextPos = com + turn * (transform.position - com) + velocity * dt;
            return true;
        }

        // Depth in the hierarchy: parents' poses are set before their children's (child bodies move on their own).
        internal int Depth
        {
            get
            {
                int d = 0;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    d++;
                return d;
            }
        }
    }
}
