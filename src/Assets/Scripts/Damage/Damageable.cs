using UnityEngine;
using System;

// NOTE: Mittenflieger Hierarchy & Layers:
//
// (1) Mesh/Collider
//
// (2) Self
//      Collider Layer Ignore Raycast (sometimes needed)
//
// [POSITION 0 0 0 EULER 0 0 0]
// (3) WreckTypes[i]->PartParent
//      Collider Layer RunwayObject
//      [+CompoundCollider / Quadtree]
//      Optional: Rigidbody
//      Optional: DamagedPart
//
// (4) WreckTypes[i]->PartsTear[j]
//      Collider Layer Wrecks / RunwayObject
//      Optional: DamagedPart
//

[RequireComponent(typeof(Rigidbody))]
public class Damageable : MonoBehaviour
{
	/// <summary>
	/// Values form numeric ranges the code depends on: each All* value sits above its members
	/// (Engine1..Engine4 are 14..17 under AllEngines 22, NoseGear..RightGear are 32..34 under
	/// AllLandingGear 39). ApplyDamageCategory selects from the first member up to the All* value,
	/// and ApplyDamage treats 32..39 as landing gear, so inserted values must stay inside these
	/// ranges.
	/// </summary>
	public enum DamageType
	{
		None = 0,
		Full = 1, Partial = 2, OutRunway = 5,
        LeftWing = 10, RightWing, LeftWingTip, RightWingTip, Engine1, Engine2, Engine3, Engine4, AllEngines = 22,
        Back = 30, Tail,
        NoseGear = 32, LeftGear, RightGear, AllLandingGear = 39,
        Wheel01 = 40, Wheel02, Wheel03, Wheel04, Wheel05, Wheel06, AllWheels = 59,
        Door1 = 60, Door2, Door3, Door4, Door5, Door6, AllDoors = 79,
        Weapon1 = 80, Weapon2, Weapon3, Weapon4, AllWeapons = 99,
		Num
	}

    /// <summary>
    /// Only _silent_ and _malfunction_ change the warning type in DamageData. Every other value,
    /// including the default ______, gives SystemsDamaged.
    /// </summary>
    public enum DamageMsgParam
    {
        _silent_ = 98, _malfunction_ = 97, ______ = 99,
        the_landing_gear = 10, a_wing = 20, an_engine = 25,
        the_back_fuselage = 30, the_fuselage = 40, the_tail = 50,

        the_runway = 100, the_ground = 110, the_water = 120,
        an_object = 130, projectiles = 200,
    }

    /// <summary>
    /// Payload sent to every DamageEventReceivers entry. HPRemaining is a 0..1 fraction, not hit
    /// points.
    /// </summary>
    [Serializable]
    public sealed class DamageData
    {
        public DamageType DamageType;
        public float HPRemaining;
        public DamageMsgParam PartMsgParam;
        public DamageMsgParam EnvMsgParam;
        public Damageable Dmgable;
        public WarningsDisplay.WarnType WarnType;

        public DamageData(DamageType damageType, float hpRemaining, DamageMsgParam partMsgParam, DamageMsgParam envMsgParam, Damageable Dmgable)
        {
            this.DamageType = damageType;
            this.HPRemaining = hpRemaining;
            this.PartMsgParam = partMsgParam;
            this.EnvMsgParam = envMsgParam;
            this.Dmgable = Dmgable;

            // The warning is chosen from the environment parameter alone; PartMsgParam has no
            // effect on it.
            if (envMsgParam == DamageMsgParam._silent_)
                WarnType = WarningsDisplay.WarnType.None;
            else if (envMsgParam == DamageMsgParam._malfunction_)
                WarnType = WarningsDisplay.WarnType.Malfunction;
            else
                WarnType = WarningsDisplay.WarnType.SystemsDamaged;
        }

        public bool IsAffectingOther(DamageType otherType)
        {
            return IsAffectingSecondary(DamageType, otherType);
        }

        /// <summary>
        /// Not symmetric: Full affects every type and a wing affects its own tip, but a tip does
        /// not affect its wing and Tail does not affect Back.
        /// </summary>
        public static bool IsAffectingSecondary(DamageType primary, DamageType secondary)
        {
            if (primary == secondary || primary == DamageType.Full)
                return true;

            if ((primary == DamageType.LeftWing && secondary == DamageType.LeftWingTip) ||
                (primary == DamageType.RightWing && secondary == DamageType.RightWingTip) ||
                (primary == DamageType.Back && secondary == DamageType.Tail))
                return true;

            return false;
        }
    }

    /// <summary>
    /// One way the object can break. TearApart runs at most once per entry; IsAppliedAlready then
    /// excludes it from Check and from the ApplyDamage overloads.
    /// </summary>
    [Serializable]
    public class WreckDetails
    {
        /// <summary>
        /// Added to the base score of 1 or 2 when the impact is hard enough. Any score above 10
        /// means damage applies, and 1 or 2 means contact only.
        /// </summary>
        public const int ScoreApplyDamage = 10;

        public DamageType DamageType;
        public float Damage;
        // NOTE: giving initial hitpoints of the projectiles or per components is probably the simplest way to take them out [PROJ DEPTH]
        public float ProjectileDamageCanTake;

        // NOTE: the damage can be given from other hits than the ImpactMinSpeed or ImpactColliders, but these two can be used
        // to display warnings in PlaneInterface or to determine the hardness of a hit regardless of the damage
        public float ImpactMinSpeed;
        // NOTE: Used only with ImpactUnsafeSpeed to detect grazing hits
        public Vector3 ImpactSafeVector;
        public float ImpactUnsafeSpeed;
        [Space(4f)]
        public Collider[] ImpactColliders;

        public DamageMsgParam PartMsgParam;

        [Space(8f)]
        public Transform PartParent; // Mesh Colliders on this won't be created
        public Transform[] PartsChild; // Mesh Colliders on this will be created
        public Transform[] PartsTear; // PartParent is considered as the first one
        public Transform[] PartsHide; // Any parts to hide at the start
        public Transform[] PartsShow; // Any parts to show

        [Space(4f)]
        public Collider[] CollidersDisable; // e.g. parents colliders
        public MonoBehaviour[] ScriptsDisable; // e.g. parents collider controllers or models

        [Space(8f)]
        public Vector3 ExplosionPosLocal;
        public float ExplosionRadius;
        public float ExplosionForce = 300f;

        // NOTE: the settings below are generated or manipulated at load time --------------
        public float ImpartedVelocity = 1f;
        public float DragFactor = 5f;

        [Space(4f)]
        public float MassTotal;
        public float MassBigParts;
        public int NumBigParts;

        [Space(8f)]
        public string CrashSFXParams;
        // ---------------------------------------------------------------------------------

        public bool IsAppliedAlready { get; private set; }

        public float ImpactMinSpeedSq
        {
            get { return ImpactMinSpeed * ImpactMinSpeed; }
        }

        /// <summary>
        /// Scores: 0 means not eligible (already applied, or negative Damage, so such entries can
        /// only be applied by type), 1 means ImpactColliders is empty and any own collider counts,
        /// 2 means the collider is listed. ImpactColliders must be non-null.
        /// </summary>
        public int Check(Collider ownCollider)
        {
            if (this.IsAppliedAlready || this.Damage < 0)
                return 0;

            if (ImpactColliders.Length > 0)
            {
                if (Array.FindIndex(ImpactColliders, coll => coll == ownCollider) < 0)
                    return 0;

                return 2; // impact colliders matching
            }
            else
                return 1; // direct damage, no direction or colliders check
        }

        public int Check(float impactSpeed, Vector3 impactVelo, Collider ownCollider)
        {
            int returnScore = this.Check(ownCollider);
            if (returnScore == 0)
                return 0;

            if (impactSpeed > ImpactMinSpeed)
            {
                // impactVelo is in the object's local space, so ImpactSafeVector is local too and
                // is treated as unit length.
                if (ImpactSafeVector != Vector3.zero && impactSpeed < ImpactUnsafeSpeed)
                {
                    float projectVelo = Vector3.Dot(impactVelo, ImpactSafeVector);
                    // Compares the velocity part perpendicular to the safe vector with
                    // ImpactMinSpeed. E.g. min 10, safe (0,0,1), velocity (0,-5,40): 1625 - 1600 =
                    // 25 < 100, so a fast slide along Z does no damage. At or above
                    // ImpactUnsafeSpeed the direction gives no protection.
                    if (impactSpeed * impactSpeed - projectVelo * projectVelo > ImpactMinSpeedSq) // apply damage if the component isn't in the safe vector
                        returnScore += ScoreApplyDamage;
                    // otherwise we fall through -- we can call the method with
                    // a velocity of the other colliding object to overcome this issue
                }
                else // apply damage unless you hit another object
                    returnScore += ScoreApplyDamage;
            }

            return returnScore;
        }

        /// <summary>
        /// Turns the listed parts into loose wreck bodies: hide, show and disable first, then one
        /// pass over PartParent (index -1) and PartsTear, then collision ignores, then the crash
        /// sound.
        /// </summary>
        public void TearApart(Transform ownTransform, Vector3 sumVelo, Vector3 impulseForce)
        {
            DamagedPartsManager DmgPMng = Useful.UseDamagedPartsMng;

            // Collected before any part is shown or gets a MeshCollider, so the ignore pass at the
            // end pairs new part colliders with the colliders that were active before tearing.
            Collider[] allCollidersInChildren = ownTransform.GetComponentsInChildren<Collider>();

            foreach (Transform partHide in PartsHide)
                partHide.gameObject.SetActive(false);
            foreach (Transform partShow in PartsShow)
                partShow.gameObject.SetActive(true);
            foreach (Collider collidDisable in CollidersDisable)
                collidDisable.enabled = false;
            foreach (MonoBehaviour scriptDisable in ScriptsDisable)
                scriptDisable.enabled = false;

            // Override parts velocity using the sum of the two colliding objects
            Vector3 partsVelo = sumVelo * ImpartedVelocity;
            float partsDragFactor = DragFactor;
            Vector3 explosionWorldPos = ownTransform.TransformPoint(ExplosionPosLocal);

            int wreckLayer = Useful.WrecksLayer;

            // E.g. MassTotal 1000, MassBigParts 600, NumBigParts 2 and six PartsTear: big parts
            // get 300 each, small ones (1000 - 600) / (6 - 2) = 100. The floors of 1 and 0.5 keep
            // masses positive when the fields are zero.
            float massPerBigPart = Mathf.Max(1, MassBigParts / Mathf.Max(1, NumBigParts)); // a plane has as central fuselage or similar as a big part

            float massPerSmallPart = Mathf.Max(0.5f, (MassTotal - MassBigParts) / Mathf.Max(1, PartsTear.Length - NumBigParts));

            ArrayR<MeshCollider> partsColliders = new ArrayR<MeshCollider>(0, 1 + PartsTear.Length + PartsChild.Length); // reserve
            for (int i = PartParent != null ? -1 : 0; i < PartsTear.Length; i++)
            {
                Transform partTr;
                float partMass;
                if (i < 0)
                {
                    partTr = PartParent;
                    partMass = massPerBigPart;
                }
                else
                {
                    partTr = PartsTear[i];
                    partMass = NumBigParts > 0 ? massPerBigPart : massPerSmallPart;
                }
                // Big-part slots go to the first parts visited, PartParent included, and a skipped
                // part still uses one. The field is consumed here, which holds only because
                // TearApart runs once per entry.
                NumBigParts--;

                GameObject objPart = partTr.gameObject;
                // The wreck layer doubles as a done mark: a part reached again through a duplicate
                // entry or another entry's TearApart is left alone. EvaluateCollision also ignores
                // this layer.
                if (objPart.layer == wreckLayer)
                    continue; // seems like a loop of the mesh or the damage has cascaded back

                if (!objPart.activeSelf) // PartParent is likely
                    objPart.SetActive(true);
                objPart.layer = wreckLayer;

                DamagedPart dmgedPart = objPart.GetComponent<DamagedPart>();
                this.AddPartMeshCollider(objPart, dmgedPart, partsColliders);

                // use physical properties at first or after broken
                bool lateDetach = false;
                if (dmgedPart != null)
                {
                    // True means the DamagedPart detaches later by itself, so no Rigidbody is
                    // added here.
                    lateDetach = dmgedPart.Prepare(partMass, ExplosionPosLocal, ExplosionForce);
                    DmgPMng.AddDamagedPart(dmgedPart);
                }
                else
                    dmgedPart = DmgPMng.AddDamagedPart(objPart);

                Renderer mainRenderer = objPart.GetComponent<Renderer>();
                if (mainRenderer != null && mainRenderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.Off)
                    mainRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;

                if (!lateDetach)
                {
                    // NOTE: If the collider-less controls are attached, there is an issue:
                    // While the Rigidbody (kinematic) has stopped, the ControlSurface (world space)
                    // will keep rotating depending on the IMyCamera, which causes the control
                    // surfaces to rotate in the opposite way.
                    Rigidbody objPartRigid = objPart.AddComponent<Rigidbody>();
                    objPartRigid.isKinematic = false;
                    objPartRigid.useGravity = true;
                    objPartRigid.velocity = partsVelo;
                    objPartRigid.mass = partMass;
                    objPartRigid.drag = partsDragFactor;
                    objPartRigid.interpolation = RigidbodyInterpolation.Interpolate;

                    Vector3 partCenterWorld = partTr.TransformPoint(objPartRigid.centerOfMass);
                    Vector3 partDirFromExpl = partCenterWorld - explosionWorldPos;
                    float distanceFree = partDirFromExpl.magnitude;
                    // Parts within 1 mm of the explosion point are pushed straight up instead of
                    // dividing by zero.
                    partDirFromExpl = distanceFree > 0.001f ? partDirFromExpl / distanceFree : Vector3.up;

                    // NOTE: A lift force equal to just one component + a bit random volitility needed so that
                    // the add-ons wouldn't fall the same way. They will appear to fall the same way anyway
                    // without further imperfection of the scripting and backup colliders at their locals zeros.
                    // Without backup colliders it should look just fine.
                    float intensityAtDist = ExplosionRadius == 0f ? 1 : Mathf.Clamp01(1 - distanceFree / ExplosionRadius);
                    // Linear falloff: radius 10 and distance 4 give 0.6 of ExplosionForce, and
                    // distance 10 or more gives 0. ExplosionRadius 0 means full force at any
                    // distance. Pushing one unit above the center of mass adds spin.
                    objPartRigid.AddForceAtPosition(partDirFromExpl * intensityAtDist * ExplosionForce + impulseForce,
                                                    partCenterWorld + Vector3.up, ForceMode.Impulse);

                    // Reached only when PartParent gets its own Rigidbody now; with a late detach
                    // PartsChild stay where they are.
                    if (partTr == PartParent)
                    {
                        // for the FBX export: PartsChild have no rigidbody so they will be a part of this single rigidbody
                        // these will now with this method:
                        // (a) got a Mesh Collider for bullet hole decals
                        // (b) inherit the object layer of the main wreck -- needed? yes.
                        foreach (Transform partChildTr in PartsChild)
                        {
                            GameObject objPartChild = partChildTr.gameObject;
                            if (objPartChild.layer == wreckLayer)
                                continue;

                            if (!objPartChild.activeSelf)
                                objPartChild.SetActive(true);
                            objPartChild.layer = wreckLayer;

                            DamagedPart dmgedChild = objPartChild.GetComponent<DamagedPart>();
                            this.AddPartMeshCollider(objPartChild, dmgedChild, partsColliders);

                            // Reparenting makes these children move with PartParent's single
                            // Rigidbody.
                            partChildTr.parent = PartParent;
                        }
                    }
                    
                    // e.g. children that belongs to two or more wrecks
                    DamagedPart[] childParts = objPart.GetComponentsInChildren<DamagedPart>();
                    foreach (DamagedPart childPart in childParts)
                    {
                        // The part's own DamagedPart was already handled above.
                        if (childPart != dmgedPart)
                        {
                            childPart.gameObject.layer = wreckLayer;
                            this.AddPartMeshCollider(childPart.gameObject, childPart, partsColliders);
                        }
                    }
                }

                // NOTE: DamagedPart (and its class inheritance) mesh colliders if any will be on the same layer as this, neither on the root layer
                // which could cause scrapes to veer off the course, but the rest will on the root layer
                foreach (Transform childTr in partTr)
                {
                    if (childTr.gameObject.layer != wreckLayer)
                        childTr.gameObject.layer = 0;
                }
            }

            // Wheel colliders and inactive objects are left out of the ignore pairs.
            foreach (Collider objPartCollider in partsColliders)
            {
                if (!(objPartCollider is WheelCollider) && objPartCollider.gameObject.activeInHierarchy)
                {
                    foreach (Collider allCollider in allCollidersInChildren)
                    {
                        if (!(allCollider is WheelCollider) && allCollider.enabled && allCollider.gameObject.activeInHierarchy)
                            Physics.IgnoreCollision(objPartCollider, allCollider);
                    }
                }
            }

            if (!string.IsNullOrEmpty(CrashSFXParams))
            {
                GameObject sfxTarget;
                Vector3 sfxPos;
                // The sound follows PartParent at its origin; without PartParent it plays on this
                // object at the explosion point.
                if (PartParent != null)
                {
                    sfxTarget = PartParent.gameObject;
                    sfxPos = Vector3.zero;
                }
                else
                {
                    sfxTarget = ownTransform.gameObject;
                    sfxPos = ExplosionPosLocal;
                }
                Useful.UseSFXManager.PlaySoundEffect(CrashSFXParams, sfxTarget, sfxPos);
            }

            // Set last; from here Check returns 0 for this entry.
            IsAppliedAlready = true;
        }

        /// <summary>
        /// Only objects without any collider get one, and each new collider is recorded for the
        /// ignore pass in TearApart.
        /// </summary>
        private void AddPartMeshCollider(GameObject objPart, DamagedPart damagedPart, ArrayR<MeshCollider> partsColliders)
        {
            // NOTE: Mesh at a layer that no longer will match ExplMask would be kept, so we can shoot wrecks and smoke with special effects
            // portions of Wrecks on PlaneParts will have no meshes (e.g. former children of the selected PartParent).
            if (objPart.GetComponent<Collider>() == null)
            {
                MeshCollider partMeshCollider = objPart.AddComponent<MeshCollider>();
                if (damagedPart != null && damagedPart.CustomColliderMesh != null)
                    partMeshCollider.sharedMesh = damagedPart.CustomColliderMesh;
                // Convex also lets the MeshCollider sit on the non-kinematic Rigidbody added
                // afterwards, which Unity does not support for concave ones.
                partMeshCollider.convex = true; // Quick fix to compensate for Raycast-less machines
                partsColliders.Add(partMeshCollider);
            }
        }
    }

    /// <summary>
    /// Throttles only OnCollisionStay; OnCollisionEnter is always evaluated.
    /// </summary>
    public const float TimeEvaluateCollisions = 0.2f; // 5 times per seconds is enough to get damage or go awry

    public Transform ParentColliders;

    [Space(4f)]
    public Useful.EventReceivers[] DamageEventReceivers;

    public float InitialHealth = 100f;
    public float DamageCanTake = 100f;
    public float ImpactSpeedAfterDestroyed = 10f;
    /// <summary>
    /// Box added once on Full destruction; Vector3.zero disables it.
    /// </summary>
    public Vector3 ColliderDimAfterDestroyed = new Vector3(4f, 1f, 6f);
    [Space(8f)]
    public WreckDetails[] WreckTypes;

    [Space(8f)]
    public Transform WreckPartCamTrack;

    [Space(4f)]
    public AudioClip ScrapeClip;
    [Range(0f, 1f)]
    public float VolumeScrape;
    public float PitchScrape;
    public float PitchScrapeMaxSpeed;
    public float MinDistVolumeScrape = 20f;
    public float MaxDistVolumeScrape = 200f;

    private Rigidbody ownRigid;
    private Vector3 prevVelo;

    private float timerEvaluateCollisions = 0f;
    private AudioSource scrapeSoundSource;

    public bool IsDestroyed
    {
        // DamageCanTake is the live health and may go below zero.
        get { return DamageCanTake <= 0f; }
    }

    public bool IsFullyDestroyed { get; private set; }

    private void Awake()
    {
        this.ownRigid = GetComponent<Rigidbody>();
        if (ScrapeClip != null)
            this.scrapeSoundSource = Useful.AddSoundEffect(gameObject, ScrapeClip, true, 0f, PitchScrape, false, -99f, 0f,
                                                           MinDistVolumeScrape, MaxDistVolumeScrape);
    }

    private void OnDestroy()
    {
        if (scrapeSoundSource != null)
            Useful.RemoveSoundSource(scrapeSoundSource);
    }

    private void FixedUpdate()
    {
        // Recorded before the early return so it always holds the velocity from before this step's
        // physics. Collision callbacks run after the physics step, when the body's velocity may
        // already reflect the impact.
        this.prevVelo = (this.ownRigid != null ? this.ownRigid.velocity : Vector3.zero);

        // While the cooldown runs, the scrape fade and the below-map check are skipped too.
        if (timerEvaluateCollisions > 0f)
        {
            timerEvaluateCollisions -= Time.fixedDeltaTime;
            return;
        }

        if (this.scrapeSoundSource != null && this.scrapeSoundSource.isPlaying)
        {
            float prevVol = Useful.GetSoundSourceVolumeSelf(this.scrapeSoundSource);
            // Volume shrinks by about a factor of (1 - dt) per evaluation, and the source stops
            // below 0.01.
            if (prevVol < 0.01f)
                this.scrapeSoundSource.Stop();
            else
                Useful.ChangeSoundSourceVolumeSelf(this.scrapeSoundSource, Mathf.Lerp(prevVol, 0f, Time.deltaTime));
        }

        // NOTE: What if the raycast hits the ground from below,
        // or the wrecks are too poorly defined and penetrate the terrain:
        // Action: Direct the wreck upwards and put it on the terrain (out of it)
        if (transform.position.y < Useful.UseDamagedPartsMng.YBelowTheMap && !IsFullyDestroyed)
            ApplyDamage(DamageType.Full, DamageMsgParam.the_ground);
    }

    private void OnCollisionEnter(Collision collision)
    {
        this.EvaluateCollision(collision);
    }

    private void OnCollisionStay(Collision collision)
    {
        if (IsDestroyed)
            return;

        if (timerEvaluateCollisions > 0f)
            return;

        this.EvaluateCollision(collision);
        // The cooldown starts only after a Stay evaluation.
        timerEvaluateCollisions = TimeEvaluateCollisions;
    }

    private void EvaluateCollision(Collision collision)
    {
        ContactPoint[] collPoints = collision.contacts;
        foreach (ContactPoint collPoint in collPoints)
        {
            Collider ownCollider, otherCollider;
            // A contact's thisCollider may belong to either body; own colliders are the direct
            // children of ParentColliders. Each contact point is evaluated separately, so one
            // collision can apply several entries.
            if (collPoint.thisCollider.transform.parent == this.ParentColliders)
            {
                ownCollider = collPoint.thisCollider;
                otherCollider = collPoint.otherCollider;
            }
            else
            {
                ownCollider = collPoint.otherCollider;
                otherCollider = collPoint.thisCollider;
            }

            this.EvaluateCollision(ownCollider, otherCollider);
        }
    }

    public void EvaluateCollision(Collider ownCollider, Collider otherCollider)
    {
        int colliderLayer = otherCollider.gameObject.layer;
        // Torn-off parts never damage this object further.
        if (colliderLayer == Useful.WrecksLayer)
            return;

        Rigidbody otherRigidbody = otherCollider.GetComponentInParent<Rigidbody>();
        // Kinematic or Rigidbody-less colliders count as stationary.
        Vector3 otherVelo = (otherRigidbody != null && !otherRigidbody.isKinematic ? otherRigidbody.velocity : Vector3.zero);

        // Impact speed is the magnitude of the sum of both velocities, using this body's pre-step
        // velocity.
        Vector3 sumVelocity = this.prevVelo + otherVelo;
        float impactSpeed = sumVelocity.magnitude;
        Vector3 impactLocalVelo = transform.InverseTransformDirection(sumVelocity);

        int maxScore = 0;
        WreckDetails applyCandidate = null;

        foreach (WreckDetails wreckDetails in this.WreckTypes)
        {
            int score = wreckDetails.Check(impactSpeed, impactLocalVelo, ownCollider);
            // Strict comparison: on equal scores the earlier WreckTypes entry wins.
            if (maxScore < score)
            {
                maxScore = score;
                applyCandidate = wreckDetails;
            }

            // grazing, that's too close to the surface
            if (score == 2 && (wreckDetails.DamageType == DamageType.Full || wreckDetails.DamageType == DamageType.Back))
            {
                // A score of exactly 2 means a listed impact collider touched without enough speed
                // for damage. Pitch and volume rise with impactSpeed up to ImpactUnsafeSpeed; an
                // ImpactUnsafeSpeed of 0 makes t 0 and the scrape silent.
                if (this.scrapeSoundSource != null)
                {
                    float t = Mathf.InverseLerp(0f, wreckDetails.ImpactUnsafeSpeed, impactSpeed);

                    scrapeSoundSource.pitch = Mathf.Lerp(PitchScrape, PitchScrapeMaxSpeed, t);
                    Useful.ChangeSoundSourceVolumeSelf(scrapeSoundSource, VolumeScrape * t);
                    if (!scrapeSoundSource.isPlaying)
                        scrapeSoundSource.Play();
                }
            }
        }

        if (applyCandidate != null)
        {
            DamageMsgParam envMsgParam = this.GetMsgParamFromLayer(colliderLayer);

            // Only a passed speed test breaks anything; otherwise just a message is sent.
            if (maxScore > WreckDetails.ScoreApplyDamage) // The whole impact zone, at least one point in it matches ~WholeVicinity
                this.ApplyDamage(applyCandidate, envMsgParam, sumVelocity, Vector3.zero);
            else if (ownCollider is WheelCollider) // Runway may a have a small enough pebble for the wheel collider
            {
                // Wheels touching anything but Structures report leaving the runway.
                if (colliderLayer != Useful.StructuresLayer)
                    this.SendDamageEventMessage(DamageType.OutRunway, DamageMsgParam.the_landing_gear, envMsgParam);
            }
            else
                this.SendDamageEventMessage(DamageType.None, applyCandidate.PartMsgParam, envMsgParam);
        }
    }

    /// <summary>
    /// Each entry whose ImpactColliders list the hit collider loses projectileDamage from
    /// ProjectileDamageCanTake for good. Entries with an empty list, or starting at 0, never take
    /// projectile damage. At most one entry breaks per hit, and the impulse reaches the body
    /// whether or not anything broke.
    /// </summary>
    public void EvaluateProjectileDamage(Collider ownCollider, float projectileDamage, Vector3 projectileImpulse = default(Vector3))
    {
        foreach (WreckDetails wreckDetails in this.WreckTypes)
        {
            float cachedDamage = wreckDetails.ProjectileDamageCanTake;
            if (cachedDamage > 0f && wreckDetails.Check(ownCollider) > 1)
            {
                cachedDamage -= projectileDamage;
                wreckDetails.ProjectileDamageCanTake = cachedDamage;
                if (cachedDamage <= 0)
                {
                    this.ApplyDamage(wreckDetails, DamageMsgParam.projectiles, this.prevVelo, projectileImpulse);
                    break;
                }
            }
        }

        if (ownRigid != null)
        {
            if (projectileImpulse != default(Vector3))
                ownRigid.AddForce(projectileImpulse, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Uses only the first entry of that type. With dependOnVelo the pre-step speed must exceed
    /// that entry's ImpactMinSpeed. Returns true only when the entry was applied.
    /// </summary>
    public bool ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam = DamageMsgParam.______, bool dependOnVelo = false)
    {
        WreckDetails wreckApply = Array.Find(WreckTypes, wd => wd.DamageType == damageType);
        if (wreckApply != null && !wreckApply.IsAppliedAlready)
        {
            if (!dependOnVelo || this.prevVelo.sqrMagnitude > wreckApply.ImpactMinSpeedSq)
            {
                this.ApplyDamage(wreckApply, envMsgParam, this.prevVelo, Vector3.zero);
                return true;
            }
        }
        return false;
    }
    public void ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam, Vector3 impulseForce)
    {
        this.ApplyDamage(damageType, envMsgParam, this.prevVelo, impulseForce);
    }
    public void ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam, Vector3 sumVelo, Vector3 impulseForce)
    {
        WreckDetails wreckApply = Array.Find(WreckTypes, wd => wd.DamageType == damageType);
        if (wreckApply != null && !wreckApply.IsAppliedAlready)
            this.ApplyDamage(wreckApply, envMsgParam, sumVelo, impulseForce);
    }

    /// <summary>
    /// Applies every entry from the first member up to, but not including, the category value:
    /// AllLandingGear covers 32..38, AllEngines 14..21, AllDoors 60..78. Any other category does
    /// nothing.
    /// </summary>
    public void ApplyDamageCategory(DamageType damageCategory, DamageMsgParam envMsgParam = DamageMsgParam.______)
    {
        DamageType dmgTypeFirst;
        if (damageCategory == DamageType.AllLandingGear)
            dmgTypeFirst = DamageType.NoseGear;
        else if (damageCategory == DamageType.AllEngines)
            dmgTypeFirst = DamageType.Engine1;
        else if (damageCategory == DamageType.AllDoors)
            dmgTypeFirst = DamageType.Door1;
        else
            return;

        WreckDetails[] wrecksApply = Array.FindAll(WreckTypes, wd => wd.DamageType >= dmgTypeFirst && wd.DamageType < damageCategory);
        foreach (WreckDetails wreckApply in wrecksApply)
        {
            if (wreckApply != null && !wreckApply.IsAppliedAlready)
                this.ApplyDamage(wreckApply, envMsgParam, this.prevVelo, Vector3.zero);
        }
    }

    private void ApplyDamage(WreckDetails wreckApply, DamageMsgParam envMsgParam, Vector3 sumVelo, Vector3 impulseForce)
    {
        DamageType damageType = wreckApply.DamageType;
        float damage = wreckApply.Damage;

        // Health drops only while positive and only for positive Damage.
        if (DamageCanTake > 0f && damage > 0f)
        {
            DamageCanTake -= damage;
            // Crossing zero through anything but Back caps every non-landing-gear entry's
            // ImpactMinSpeed at ImpactSpeedAfterDestroyed and removes grazing protection, so a
            // destroyed airframe breaks on light contact. Gear (32..39) keeps its thresholds.
            // ImpactSpeedAfterDestroyed of 0 or less turns this off.
            if (DamageCanTake <= 0f && ImpactSpeedAfterDestroyed > 0f && damageType != DamageType.Back)
            {
                foreach (WreckDetails wreckLive in WreckTypes)
                {
                    if (wreckLive.DamageType < DamageType.NoseGear || wreckLive.DamageType > DamageType.AllLandingGear)
                    {
                        wreckLive.ImpactMinSpeed = Mathf.Min(wreckLive.ImpactMinSpeed, ImpactSpeedAfterDestroyed);
                        wreckLive.ImpactSafeVector = Vector3.zero;
                    }
                }
            }
        }
        // Set even for non-positive Damage.
        if (damageType == DamageType.Full)
            IsFullyDestroyed = true;

        // The message goes last so receivers see the updated health and torn parts.
        wreckApply.TearApart(transform, sumVelo, impulseForce);
        SetColliderReplacement(damageType);

        // send damage message
        if (damage >= 0) // damage < 0f is a silent or targeted method, used by the multiplayer with the status message
            this.SendDamageEventMessage(damageType, wreckApply.PartMsgParam, envMsgParam);
    }

    /// <summary>
    /// Highest ImpactUnsafeSpeed among Full entries, or 0 if there are none.
    /// </summary>
    public float GetBellyLandingSpeed()
    {
        float landingSpeed = 0f;
        for (int i = WreckTypes.Length - 1; i >= 0; i--)
        {
            WreckDetails wreckDetails = this.WreckTypes[i];
            if (wreckDetails.DamageType == DamageType.Full)
                landingSpeed = Mathf.Max(landingSpeed, wreckDetails.ImpactUnsafeSpeed);
        }
        return landingSpeed;
    }

    /// <summary>
    /// Structures is reported as the runway, and unknown layers as an object.
    /// </summary>
    private DamageMsgParam GetMsgParamFromLayer(int layer)
    {
        DamageMsgParam envMsgParam;
        if (layer == Useful.TerrainsLayer)
            envMsgParam = DamageMsgParam.the_ground;
        else if (layer == Useful.WaterLayer)
            envMsgParam = DamageMsgParam.the_water;
        else if (layer == Useful.StructuresLayer)
            envMsgParam = DamageMsgParam.the_runway;
        else
            envMsgParam = DamageMsgParam.an_object;
        return envMsgParam;
    }

    public void SendDamageEventMessage(DamageType dmgType, DamageMsgParam partMsgParam, DamageMsgParam envMsgParam)
    {
        // E.g. 40 left of 100 gives 0.4, and negative health gives 0. InitialHealth must be
        // nonzero.
        float fractionHpRemaining = Mathf.Clamp01(DamageCanTake / InitialHealth);

        DamageData msgArgs = new DamageData(dmgType, fractionHpRemaining, partMsgParam, envMsgParam, this);
        foreach (Useful.EventReceivers damEveRecv in this.DamageEventReceivers)
        {
            damEveRecv.SendMessage(msgArgs, gameObject);
        }
    }

    // Repulsion against exploded airplanes or when trying to climb and stay on top
    private void SetColliderReplacement(DamageType dmgType)
    {
        // Zeroing the size makes this run once even if Full is applied again.
        if (dmgType == DamageType.Full && ColliderDimAfterDestroyed != Vector3.zero)
        {
            BoxCollider boxCol = gameObject.AddComponent<BoxCollider>();
            boxCol.size = ColliderDimAfterDestroyed;
            ColliderDimAfterDestroyed = Vector3.zero;
            ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous; // Incompatible with kinematic
        }
    }
}
