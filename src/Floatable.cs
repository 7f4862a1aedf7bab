/*
 * Simulates buoyancy and water drag for a Rigidbody from box-shaped floaters. ExplicitInit, run
 * from Awake, derives each floater's size data, a bounding radius and speed limits in m/s that
 * FixedUpdate depends on. Each physics step does nothing while the bounding sphere is above the
 * water; otherwise it slows the body, estimates each enabled floater's submerged volume from its
 * lowest corner and pushes there with a buoyant force. Submerged floaters gradually lose buoyancy,
 * and impacts above the speed limits can disable a floater through Damageable and spawn a wreck
 * hit collider.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Floatable:ExplicitInitBehaviour
{
    [System.Serializable]
    public sealed class Floater
    {
        /// <summary>
        /// Per-axis thresholds on an axis's upward component; below them the axis adds only part of
        /// its half-extent to the lowest-corner estimate.
        /// </summary>
        public Vector3 InclinesCos = new Vector3(0.18f, 0.18f, 0.18f);
        /// <summary>
        /// Fraction by which the force point moves from the lowest corner toward the upper corner
        /// when the body there is not moving down.
        /// </summary>
        [Range(0,0.5f)]
        public float Attenuation = 0.4f;
        public Transform Trans;
        public float SinkRate;
        public Damageable.DamageType DamageType;

        [HideInInspector]
        public Vector3 Extents;
        [HideInInspector]
        public Vector3 DiagonalsLen;
        float volume;
        float sectionToVolume;

        float sinkedStatus;

        /// <summary>
        /// when set to true, the floater is equivalent to an empty space
        /// </summary>
        public bool Disabled 
        {
            get { return sectionToVolume<0; }
            // Assigning any value makes the ratio negative, which the getter reads as disabled.
            set { sectionToVolume=-1; }
        }

        /// <summary>
        /// Volume and diagonals use the full scale before Extents is halved: scale (2,1,4) gives
        /// volume 8, DiagonalsLen.y = sqrt(4+16) ≈ 4.47, sectionToVolume ≈ 8 / 4.47 ≈ 1.79 and
        /// Extents (1,0.5,2).
        /// </summary>
        public void Init()
        {
            Extents = Trans.localScale;
            volume = Extents.x * Extents.y * Extents.z;
            DiagonalsLen=new Vector3(Mathf.Sqrt(Extents.y * Extents.y + Extents.z * Extents.z),
                                     Mathf.Sqrt(Extents.x * Extents.x + Extents.z * Extents.z),
                                     Mathf.Sqrt(Extents.x * Extents.x + Extents.y * Extents.y));

            float yCross = Extents.y * DiagonalsLen.y;
            sectionToVolume = volume / yCross;

            Extents *= 0.5f;
        }

        public void RefreshSinking(float dt)
        {
            // A non-negative dt adds dt × SinkRate, so SinkRate 0.5 reaches full sinking after 2
            // s; a negative dt resets it to 0.
            sinkedStatus = dt >= 0 ? Mathf.Clamp01(sinkedStatus + dt * SinkRate) : 0;
        }

        public float GetUnderwaterVolume(float underwaterSection)
        {
            // Scales the section by sinking, so a fully sunk floater gives no volume, and caps the
            // result at the box volume.
            return Mathf.Min((1 - sinkedStatus) * underwaterSection * sectionToVolume, volume);
        }
    }

    [System.Serializable]
    public sealed class WaterDevice
    {
        public WaterDeviceType DeviceType;
        public Transform Trans;
        public float Fraction;
        public float Param;
    }

    public enum WaterDeviceType:byte
    {
        Rudder = 0,
        Thruster = 1,
        Propeller = 2,

        BowFlap = 10,
        DualUse = 11
    }

    public bool InWater { get; protected set; }

    [Space(5)]
    public float MaxVSpeed = 50;
    public float MaxVDeceleration = 120;
    [Space(5)]
    public float MaxHSpeed = 250;
    public float MaxHDeceleration = 40;

    [Space(5)]
    public float DepthOffsetHitCollider = 2;
    public string WaterSFXParams="WaterImpact";
    [Space(5)]
    public Floater[] Floaters;

    protected Rigidbody ownRigid;
    protected Damageable damageable;

    /// <summary>
    /// Radius around the object centre enclosing every floater: centre distance plus half-diagonal.
    /// </summary>
    protected float maxRadius;
    protected float crtWaterY;

    protected float timeAddedWreckHitCollider;
    protected float timeLastAddedSFX;

    public override void ExplicitInit()
    {
        // The guard stops repeated calls from converting the speed limits from km/h twice.
        if (initialized) return;

        maxRadius = 0;
        Vector3 pos = transform.position;
        foreach (Floater floater in Floaters)
        {
            floater.Init();
            float rd = (floater.Trans.position - pos).magnitude + floater.Extents.magnitude;
            if (maxRadius < rd) maxRadius = rd;
        }

        MaxVSpeed *= Useful.ConvKmHToMS;
        MaxHSpeed *= Useful.ConvKmHToMS;

        initialized = true;
    }

    protected virtual void Awake()
    {
        ExplicitInit();

        ownRigid = GetComponent<Rigidbody>();
        damageable = GetComponent<Damageable>();
    }

    protected virtual void FixedUpdate()
    {
        Vector3 pos=transform.position;
        crtWaterY = Useful.UseWorldContainer.GetWaterY(pos);
        // The lowest point of the bounding sphere is above the water, so no floater can touch it;
        // sinking resets once on leaving.
        if(pos.y-maxRadius>crtWaterY)
        {//out of water
            if (InWater)
            {
                foreach (Floater floater in Floaters)
                {
                    if (!floater.Disabled) floater.RefreshSinking(-1);
                }
                InWater = false;
            }
            return;
        }

        float deltaTime = Time.fixedDeltaTime;
        bool adddamage = false;

        float vSpeed = 0, hSpeed = 0;

        bool tryInWater = pos.y <= crtWaterY;
        if (InWater)
        {//friction with the water
            Vector3 v = ownRigid.velocity;

            float vSign = Mathf.Sign(v.y);
            vSpeed = vSign * v.y;

            // Vertical deceleration grows linearly with speed up to MaxVDeceleration; exceeding
            // MaxVSpeed marks the step as damaging.
            float fracV = vSpeed / MaxVSpeed;
            float decelerationV;
            if (fracV > 1)
            {
                decelerationV = MaxVDeceleration;
                adddamage = true;
            }
            else decelerationV = MaxVDeceleration * fracV;

            v.y = 0;
            hSpeed = v.magnitude;

            // Horizontal deceleration grows with squared speed: with MaxHSpeed 250 km/h (about
            // 69.4 m/s) and MaxHDeceleration 40, 34.7 m/s gives fracH 0.25 and 10 m/s².
            float fracH = hSpeed*hSpeed / (MaxHSpeed * MaxHSpeed);
            float decelerationH;
            if (fracH > 1)
            {
                decelerationH = MaxHDeceleration;
                adddamage = true;
            }
            else decelerationH = MaxHDeceleration * fracH;

            // ForceMode.Acceleration makes the drag independent of mass.
            v = hSpeed > 0.000001f ? v / hSpeed : Vector3.zero;
            ownRigid.AddForce(-vSign*decelerationV*Vector3.up - decelerationH*v, ForceMode.Acceleration);
        }

        // Deepest (most negative) depth among floaters damaged this step; 0 means none.
        float downMostLocalY = 0;
        foreach (Floater floater in Floaters)
        {
            if (floater.Disabled) continue;
            
            Transform floaterT = floater.Trans;
            Vector3 center=floaterT.position;

            // Each axis is flipped to point upward and shortened when near horizontal, so center -
            // x - y - z approximates the lowest corner.
            Vector3 x=floaterT.right;
            float sx=Mathf.Sign(x.y);
            float fx=sx*x.y;
            float extentX = floater.Extents.x * Mathf.InverseLerp(0, floater.InclinesCos.x, fx);
            x *= sx * extentX;
            
            Vector3 y=floaterT.up;
            float sy = Mathf.Sign(y.y);
            float fy = sy * y.y;
            float extentY = floater.Extents.y * Mathf.InverseLerp(0, floater.InclinesCos.y, fy);
            y *= sy*extentY;


            Vector3 z = floaterT.forward;
            float sz = Mathf.Sign(z.y);
            float fz = sz * z.y;
            float extentZ = floater.Extents.z * Mathf.InverseLerp(0, floater.InclinesCos.z, fz);
            z *= sz * extentZ;


            Vector3 downMost = center - x - y - z;
            float dstOutOfWater = downMost.y - crtWaterY;
            if (dstOutOfWater < 0)
            {
                tryInWater = true; floater.RefreshSinking(deltaTime);
                float diagonalLen;

                Vector3 mostUpperOther;
                // Picks the corner on the face perpendicular to the most vertical axis that lies
                // opposite downMost across that face, with that face's diagonal length.
                if (-x.y < -y.y)
                {
                    mostUpperOther = center + y + (-x.y < -z.y ? z - x : x - z);
                    diagonalLen = (-x.y < -z.y) ? floater.DiagonalsLen.x : floater.DiagonalsLen.z;
                }
                else 
                {
                    mostUpperOther = center + x + (-y.y < -z.y ? z - y : y - z);
                    diagonalLen = (-y.y < -z.y) ? floater.DiagonalsLen.y : floater.DiagonalsLen.z;
                }

                float mostUpperOtherY = mostUpperOther.y - crtWaterY;
                float underwaterSection;
                // If that corner is above water, similar triangles give the submerged part of the
                // diagonal: depth 1 and height 1 give fraction 1, half the diagonal, and a
                // triangle of area diagonal / 4; otherwise both corners are under water and the
                // trapezoid area uses both depths.
                if (mostUpperOtherY > 0.000001f)
                {
                    float fraction = -dstOutOfWater / mostUpperOtherY;
                    float underwaterDiagonal = fraction * diagonalLen / (1 + fraction);
                    underwaterSection = -dstOutOfWater * underwaterDiagonal * 0.5f;
                }
                else underwaterSection = -(dstOutOfWater + mostUpperOtherY) * diagonalLen * 0.5f;

                float underwaterVolume = floater.GetUnderwaterVolume(underwaterSection);
                float velY = ownRigid.GetPointVelocity(downMost).y;
                // Moving down, the force acts at the lowest corner; otherwise it shifts toward the
                // upper corner by Attenuation.
                float f = velY < 0?1:1-floater.Attenuation;

                Vector3 atPos = Vector3.Lerp(mostUpperOther, downMost, f);
                // Upward force of gravity × water density × submerged volume, applied off-centre
                // so it also adds torque.
                ownRigid.AddForceAtPosition(new Vector3(0, Useful.Gravity * Useful.WaterDensity * underwaterVolume, 0), atPos, ForceMode.Force);

                if (TryApplyDamage(floater, adddamage, vSpeed, hSpeed) && downMostLocalY>dstOutOfWater)
                {
                    downMostLocalY = dstOutOfWater;
                }
            }
            else floater.RefreshSinking(-1);
        }

        if (InWater != tryInWater)
        {
            if (tryInWater && Time.time - timeLastAddedSFX > 1)
            {
                Useful.UseSFXManager.PlaySoundEffect(WaterSFXParams, gameObject, new Vector3(0,-1,0));
                timeLastAddedSFX = Time.time;
            }

            InWater = tryInWater;
        }

        // A damaged floater spawns a wreck hit collider DepthOffsetHitCollider below its depth, at
        // most once per second.
        if(downMostLocalY<0)
        {
            if(Time.time-timeAddedWreckHitCollider>1)
            {
                Vector3 crashPos = pos;
                crashPos.y = crtWaterY + downMostLocalY - DepthOffsetHitCollider;

                Useful.UseDamagedPartsMng.CreateWreckHitCollider(crashPos, transform.forward);

                timeAddedWreckHitCollider = Time.time;
            }
        }
    }

    /// <summary>
    /// Damages only when the step exceeded a speed limit and the floater has a damage type; the
    /// floater is then disabled so later steps skip it, and true lets FixedUpdate record its depth.
    /// </summary>
    protected virtual bool TryApplyDamage(Floater floater, bool damaged, float vSpeed, float hSpeed)
    {
        if(damaged && floater.DamageType != Damageable.DamageType.None)
        {
            floater.Disabled = true;
            damageable.ApplyDamage(floater.DamageType, Damageable.DamageMsgParam.the_water, false);

            return true;
        }

        return false;
    }
}
