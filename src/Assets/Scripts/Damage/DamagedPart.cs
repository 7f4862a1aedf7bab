using UnityEngine;

public class DamagedPart : MonoBehaviour
{
    /// <summary>
    /// TimeLateDetach at or below this marks the special detach path, and the amount below it
    /// encodes the impulse. E.g. -999 with ExplosionForce 300 becomes -1299 in Prepare, and
    /// RefreshOnFixedUpdate pushes with -999 - (-1299) = 300.
    /// </summary>
    private const float TimeFlagSpecialDetach = -999f;

    // NOTE: this needs to be set only when the wrecks have an obfuscator script
    // if, in the future, it can be removed again from the wrecks, then this can be replaced with Mesh
    public Mesh CustomColliderMesh;

    public Transform ParentWreckLateDetach;
    public float TimeLateDetach;
    public Vector3 ImpulseLateDetach;

    public float TimeAlive = 20f;

    [Space(6f)]
    public int IdxTarget;

    private float partMass;

    /// <summary>
    /// Returns true when the part detaches later, so TearApart adds no Rigidbody. A TimeAlive of 0
    /// means the part never expires.
    /// </summary>
    public bool Prepare(float partMass, Vector3 explosionPosLocalParent, float explosionForce)
    {
        if (TimeAlive == 0f)
            TimeAlive = float.MaxValue;

        if (ParentWreckLateDetach != null)
        {
            // The timed detach is used only if that parent is already an active wreck; otherwise
            // the link is dropped and the part detaches now.
            if (ParentWreckLateDetach.gameObject.layer == Useful.WrecksLayer &&
                ParentWreckLateDetach.gameObject.activeInHierarchy)
            {
                transform.parent = ParentWreckLateDetach;
                this.partMass = partMass;
                return true;
            }
            else
                ParentWreckLateDetach = null;
        }
        else if (TimeLateDetach <= TimeFlagSpecialDetach)
        {
            // On this path ImpulseLateDetach holds a position in the parent's space, not an
            // impulse.
            this.partMass = partMass;
            ImpulseLateDetach = explosionPosLocalParent; // caching pos
            TimeLateDetach -= explosionForce;
            return true;
        }
        return false;
    }

    public void Register(Transform parent, float timeOffset, float timeAliveRandomOffset)
    {
        if (ParentWreckLateDetach == null)
        {
            if (TimeLateDetach <= TimeFlagSpecialDetach)
            {
                ParentWreckLateDetach = parent;
                timeAliveRandomOffset += timeOffset; // this special path is the only one getting the random offset
                // Zeroing keeps the impulse encoded in TimeLateDetach intact.
                timeOffset = 0f;
            }
            else
                transform.parent = parent;
        }

        TimeAlive += timeOffset + timeAliveRandomOffset;
        TimeLateDetach += timeOffset;
        IdxTarget = -10;
    }

    /// <summary>
    /// Returns -1 to despawn, 1 while alive with the -10 index from Register, otherwise 0.
    /// TimeAlive only counts down once the timed detach is done.
    /// </summary>
    public int RefreshStatus(float dt, float minY)
    {
        if (transform.position.y < minY)
            return -1; // despawn - without animating

        if (TimeLateDetach > 0f && ParentWreckLateDetach != null)
        {
            TimeLateDetach -= dt;
            if (TimeLateDetach > 0f)
                return 0;

            // Rigidbody with the same params at the last detachment time
            Rigidbody parentRigid = ParentWreckLateDetach.GetComponent<Rigidbody>();
            if (parentRigid != null)
            {
                // Detached to the wreck's parent with the wreck's velocity and drag; here
                // ImpulseLateDetach is a direction in the wreck's space.
                transform.parent = ParentWreckLateDetach.parent;
                Rigidbody objPartRigid = gameObject.AddComponent<Rigidbody>();
                objPartRigid.isKinematic = false;
                objPartRigid.useGravity = true;
                objPartRigid.interpolation = RigidbodyInterpolation.Interpolate;
                objPartRigid.velocity = parentRigid.velocity;
                objPartRigid.mass = partMass;
                objPartRigid.drag = parentRigid.drag;

                // transform the cached position and direction according to the parent's transform
                // it could have been rotated since then or scaled
                ImpulseLateDetach = ParentWreckLateDetach.TransformDirection(ImpulseLateDetach);
                objPartRigid.AddForce(ImpulseLateDetach, ForceMode.Impulse);
            }

            // The link is dropped even if the wreck has no Rigidbody, leaving the part attached.
            TimeLateDetach = 0f;
            ParentWreckLateDetach = null;
        }

        TimeAlive -= dt;
        if (TimeAlive > 0f)
            return IdxTarget == -10 ? 1 : 0;

        return -1; // despawn
    }

    public void RefreshOnFixedUpdate()
    {
        // NOTE: the following is the only code needed for situations where the parent has an active rigidbody that may destroy non-ground
        // wreck objects before they are pulled off, e.g. attaching rigidbodies to certain objects which are two levels in the hierarchy,
        // maybe even to all of them along the way... the destroy code then begins with the lower components and not the parent (which is at
        // the end)...
        if (TimeLateDetach <= TimeFlagSpecialDetach && ParentWreckLateDetach != null)
        {
            // Read before reparenting and before this part has its own Rigidbody.
            Rigidbody parentRigid = GetComponentInParent<Rigidbody>(); // which may have kin & comp & rigid in descendants
            transform.parent = ParentWreckLateDetach; // deactivate the rigidbody by attaching to a part without rigidbody
            Rigidbody objPartRigid = gameObject.AddComponent<Rigidbody>();
            objPartRigid.isKinematic = false;
            objPartRigid.useGravity = true;
            objPartRigid.interpolation = RigidbodyInterpolation.Interpolate;
            objPartRigid.velocity = parentRigid.velocity;
            objPartRigid.mass = partMass;
            objPartRigid.drag = parentRigid.drag;

            float alreadyLateFactor = TimeFlagSpecialDetach - TimeLateDetach;

            Vector3 impulsePosParent = parentRigid.transform.TransformPoint(ImpulseLateDetach);
            Vector3 impulsePosThis = transform.TransformPoint(objPartRigid.centerOfMass);
            // Pushed away from the cached explosion point, one unit above its center of mass.
            Vector3 impulseRecForce = (impulsePosThis - impulsePosParent).normalized;
            objPartRigid.AddForceAtPosition(impulseRecForce * alreadyLateFactor, impulsePosThis + Vector3.up, ForceMode.Impulse);

            TimeLateDetach = 0f;
            ParentWreckLateDetach = null;
        }
    }
}
