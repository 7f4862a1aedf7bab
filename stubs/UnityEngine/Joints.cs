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

        // Moves the bodies so that the anchors meet and takes away their velocity apart at the anchors.
        internal void Step()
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
            Vector3 err = pb - pa;
            a.transform.position += err * wa;
            Vector3 rel = (dynB ? b.GetPointVelocity(pb) : Vector3.zero) - a.GetPointVelocity(pa);
            a.velocity += rel * wa;
            if (dynB)
            {
                b.transform.position -= err * (1 - wa);
                b.velocity -= rel * (1 - wa);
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
