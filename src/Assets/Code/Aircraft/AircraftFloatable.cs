/*
 * Adds aircraft-specific flooding and impact damage on top of the base floating behaviour. While
 * the hull is in water, a check runs every 1.5 s: it damages engines that are below the water line
 * and turns open flood doors into extra sink rate. TryApplyDamage adds landing-gear breakage on
 * hard water contact and extra sinking when the tail breaks. Sink spreads an added sink rate over
 * the Full and Back floaters.
 */
using UnityEngine;

public class AircraftFloatable : Floatable
{
    [System.Serializable]
    public struct FloodDoor
    {
        public int IdxDoor;
        public float SinkRate; // m/s
    }

    [Space(5)]
    public FloodDoor[] FloodDoors;

    [Space(5)]
    public float MinSpeedBreakLandingGear = 90f;  // km/h

    private AircraftPhysics aircraft;
    private Interior interior;
    private float timerChecks;

    protected override void Awake()
    {
        base.Awake();

        aircraft = GetComponent<AircraftPhysics>();
        interior = GetComponent<Interior>();

        // The Inspector value is in km/h and is converted once here, so the conversion happens
        // only as often as Awake runs.
        MinSpeedBreakLandingGear /= Useful.ConvMSToKmH;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (InWater)
        {
            aircraft.InWater = true;

            // The timer starts at zero, so the first check runs on the first water frame. The
            // timer only counts down while in water.
            if (timerChecks <= 0f)
            {
                // check engines
                for (int i = 0; i < aircraft.Engines.Length; ++i)
                {
                    // Engines with a negative malfunction value are skipped.
                    if (aircraft.GetMalfunction(Damageable.DamageType.Engine1, i) < 0f)
                        continue;

                    AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];

                    // Damage types for engines are consecutive, so Engine1 + i selects engine i.
                    if (engine.Trans.position.y <= crtWaterY)
                        damageable.SendDamageEventMessage(
                            Damageable.DamageType.Engine1 + i,
                            Damageable.DamageMsgParam.an_engine,
                            Damageable.DamageMsgParam.the_water
                        );
                }

                if (interior != null)
                {
                    // check hatches and doors
                    float addedSinkRate = 0f;

                    for (int i = 0; i < FloodDoors.Length; ++i)
                    {
                        FloodDoor floodDoor = FloodDoors[i];

                        if (floodDoor.SinkRate <= 0f)
                            continue;

                        if (interior.DoorsOperations[floodDoor.IdxDoor].IsOpenOrOpening)
                        {
                            addedSinkRate += floodDoor.SinkRate;
                            // FloodDoor is a struct, so the zeroed copy must be written back. This
                            // lets each door add its rate only once. For example, doors with rates
                            // 0.2 and 0.1 that are both open give one Sink(0.3), and later checks
                            // add nothing.
                            floodDoor.SinkRate = 0f;
                            FloodDoors[i] = floodDoor;
                        }
                    }

                    if (addedSinkRate > 0f)
                        Sink(addedSinkRate);
                }

                timerChecks = 1.5f;
            }
            else
            {
                timerChecks -= Time.fixedDeltaTime;
            }
        }
        else
        {
            aircraft.InWater = false;
        }
    }

    protected override bool TryApplyDamage(Floatable.Floater floater, bool damaged, float vSpeed, float hSpeed)
    {
        bool result = base.TryApplyDamage(floater, damaged, vSpeed, hSpeed);

        if (floater.DamageType == Damageable.DamageType.Full)
        {
            // Gear breaks only when either speed reaches the threshold and the gear state is 1.
            // This check does not depend on the base result.
            if (
                (vSpeed >= MinSpeedBreakLandingGear || hSpeed >= MinSpeedBreakLandingGear) &&
                aircraft.GearStateByAnimation == 1
            )
            {
                // break landing gear
                damageable.ApplyDamageCategory(
                    Damageable.DamageType.AllLandingGear,
                    Damageable.DamageMsgParam.the_water
                );
            }
        }
        else if (result && floater.DamageType == Damageable.DamageType.Back)
        {
            // break tail, then sink
            Sink(0.3f);
        }

        return result;
    }

    public void Sink(float addedSinkRate) // m/s
    {
        // Only enabled floaters of type Full or Back receive the added rate.
        for (int i = 0; i < Floaters.Length; ++i)
        {
            Floatable.Floater floater = Floaters[i];
            if (
                !floater.Disabled &&
                (
                    floater.DamageType == Damageable.DamageType.Full ||
                    floater.DamageType == Damageable.DamageType.Back
                )
            )
                floater.SinkRate += addedSinkRate;
        }
    }
};
