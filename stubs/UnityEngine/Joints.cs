// Stand-in for Unity's Joint and ConfigurableJoint: a joint whose linear motion is locked keeps its anchors together.
namespace UnityEngine
{
    public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public Vector3 axis = Vector3.right;
        public bool autoConfigureConnectedAnchor = true;
        public bool enableCollision;
        public bool enablePreprocessing = true;

        public Joint()
        {
            Physics.joints.Add(this);
        }

        internal virtual bool Locked { get { return false; } }

        // Impulses at the anchors (turning the bodies too) take away their velocity apart there, and a fifth of the gap
        // between the anchors each step.
        internal void Step(float dt)
        {
            Rigidbody a = GetComponent<Rigidbody>(), b = connectedBody;
            if (!Locked || a == null || !a.gameObject.activeInHierarchy)
                return;
            bool dynA = a.Dynamic, dynB = b != null && b.Dynamic;
            if (!dynA && !dynB)
                return;
            Vector3 pa = transform.TransformPoint(anchor);
            Vector3 pb = b != null ? b.transform.TransformPoint(connectedAnchor) : connectedAnchor;
            float wa = dynA ? (dynB ? b.mass / (a.mass + b.mass) : 1) : 0;
            a.transform.position += (pb - pa) * wa;
            if (dynB)
                b.transform.position -= (pb - pa) * (1 - wa);
            pa = pb = transform.TransformPoint(anchor);
            for (int iteration = 0; iteration < 8; iteration++)
                for (int i = 0; i < 3; i++)
                {
                    Vector3 n = new Vector3(i == 0 ? 1 : 0, i == 1 ? 1 : 0, i == 2 ? 1 : 0);
                    float rel = Vector3.Dot((dynB ? b.GetPointVelocity(pb) : Vector3.zero) - a.GetPointVelocity(pa), n);
                    Vector3 impulse = n * (rel / ((dynA ? a.InverseMassAt(pa, n) : 0) + (dynB ? b.InverseMassAt(pb, n) : 0)));
                    if (dynA)
                        a.ApplyImpulse(impulse, pa);
                    if (dynB)
                        b.ApplyImpulse(-impulse, pb);
                }
        }
    }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;

        /// <summary>
        /// The joint acts only when all three linear axes are Locked, and Limited counts as Free,
        /// while Unity holds Limited axes within their limits and also enforces the angular
        /// motions.
        /// </summary>
        internal override bool Locked
        {
            get
            {
                return xMotion == ConfigurableJointMotion.Locked && yMotion == ConfigurableJointMotion.Locked
                    && zMotion == ConfigurableJointMotion.Locked;
            }
        }
    }
}
