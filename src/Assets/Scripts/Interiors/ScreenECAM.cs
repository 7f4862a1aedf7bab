/*
 * Drives per-engine gauges every frame. For each engine, it turns the throttle fraction into
 * needle angles and labels, eases a displayed temperature toward its target, and greys out stopped
 * engines. EnginesDispPrms is indexed in step with aircraft.Engines. ExplicitInit must run first,
 * because it sets aircraft and seeds each CrtTemperature.
 */
#region Using Directives

using UnityEngine;

#endregion

public class ScreenECAM : ScreenCockpit
{
    [System.Serializable]
    public sealed class EngineDisplayParams
    {
        public Transform PowerNeedle;
        public UILabel PowerLabel;
        public UISprite PowerBackDial;

        [Space(4)]
        public UILabel NPRPMLabel;

        [Space(4)]
        public Transform TempNeedle;
        public UILabel TempLabel;
        [HideInInspector]
        public float CrtTemperature;
    }

    #region Serialized Variables

    [Space(5)]
    public EngineDisplayParams[] EnginesDispPrms;

    [Space(5)]
    public float PowerNeedleIdleAngle;
    public float PowerNeedleFullAngle;
    public float TempNeedleMinAngle;
    public float TempNeedleMaxAngle;

    [Space(5)]
    public Color ONColor;
    public Color OFFColor;

    [Space(5)]
    public Transform Flaps;

    #endregion

    #region Private Variables

    private AircraftPhysics aircraft;

    [Space(5)]
    public float NPRPMIdle = 625; // rpm
    public float NPRPMFull = 884; // rpm

    public float AmbientTemperature = 15;   // C
    public float IdleTemperature = 472;     // C
    public float FullTemperature = 1064;    // C
    /// <summary>
    /// Fraction of the remaining gap closed per frame. Going from 472 toward 1064, the first frame
    /// moves 0.0008 * 592 ≈ 0.47.
    /// </summary>
    public float LerpTemperature = 0.0008f;

    #endregion

    #region Methods

    public override void ExplicitInit(PhysSystem physSystem)
    {
        base.ExplicitInit(physSystem);
        aircraft = physSystem as AircraftPhysics;

        // Assign initial magic temperature
        for (int idx = aircraft.Engines.Length - 1; idx >= 0; idx--)
        {
            var engine = aircraft.Engines[idx];
            float thrott = engine.GetThrottle(aircraft.EngineIdleRPM, aircraft.EngineFullRPM);
            // A stopped engine starts at ambient. A running one starts at its throttle
            // temperature, so throttle 0.5 gives Lerp(472, 1064, 0.5) = 768 and the gauge doesn't
            // sweep up on spawn.
            EnginesDispPrms[idx].CrtTemperature = (engine.RPM == 0) ? AmbientTemperature :
                Mathf.Lerp(IdleTemperature, FullTemperature, thrott);
        }
    }

    private void Update()
    {
        float rpmIdle = aircraft.EngineIdleRPM;

        for (int idx = aircraft.Engines.Length - 1; idx >= 0; idx--)
        {
            var engine = aircraft.Engines[idx];
            var dispPrms = EnginesDispPrms[idx];
            float rpm = engine.RPM;

            // Act
            Color crtColor;
            float tempCalc;
            if (rpm != 0)
            {
                float throttle = engine.GetThrottle(rpmIdle, aircraft.EngineFullRPM);
                tempCalc = Mathf.Lerp(IdleTemperature, FullTemperature, throttle);
                Useful.ChangeTransformLocalEulers(dispPrms.PowerNeedle.transform, Useful.ElemName.Z,
                    Mathf.Lerp(PowerNeedleIdleAngle, PowerNeedleFullAngle, throttle));
                dispPrms.PowerLabel.text = (throttle * 100).ToString("F1");
                // Below idle, raw rpm is scaled against idle, so rpm at 0.4 of idle shows 0.4 *
                // 625 = 250. At or above idle, it interpolates by throttle between 625 and 884.
                if (rpm >= rpmIdle)
                    dispPrms.NPRPMLabel.text = Mathf.Lerp(NPRPMIdle, NPRPMFull, throttle).ToString("F0");
                else
                    dispPrms.NPRPMLabel.text = Mathf.Lerp(0, NPRPMIdle, rpm / rpmIdle).ToString("F0");
                // Shows the eased value from the previous frame, so the label lags behind throttle
                // changes.
                dispPrms.TempLabel.text = dispPrms.CrtTemperature.ToString("F0");

                crtColor = ONColor;
            }
            else
            {
                tempCalc = AmbientTemperature;
                dispPrms.PowerLabel.text = "XX";
                dispPrms.TempLabel.text = "XX";
                dispPrms.NPRPMLabel.text = "XX";

                crtColor = OFFColor;
            }

            dispPrms.CrtTemperature = Mathf.Lerp(dispPrms.CrtTemperature, tempCalc, LerpTemperature);

            // Ambient maps to TempNeedleMinAngle and full to TempNeedleMaxAngle, with InverseLerp
            // clamping to 0..1.
            float tempPerc = Mathf.InverseLerp(AmbientTemperature, FullTemperature, dispPrms.CrtTemperature);
            Useful.ChangeTransformLocalEulers(dispPrms.TempNeedle.transform, Useful.ElemName.Z,
                Mathf.Lerp(TempNeedleMinAngle, TempNeedleMaxAngle, tempPerc));

            // Check Color Texts (Used Power one), as all graphics will be based on it
            if (dispPrms.PowerLabel.color != crtColor)
            {
                dispPrms.PowerLabel.color = crtColor;
                dispPrms.TempLabel.color = crtColor;
                dispPrms.NPRPMLabel.color = crtColor;

                // Needles and dial are toggled only when the power label's colour changes, not
                // every frame.
                bool onOrOff = (crtColor == ONColor);
                dispPrms.PowerNeedle.gameObject.SetActive(onOrOff);
                dispPrms.PowerBackDial.enabled = onOrOff;
                dispPrms.TempNeedle.gameObject.SetActive(onOrOff);
            }
        }

        // Flaps indicator turns opposite to the flap angle, so position 0.5 with max 40 gives -20
        // degrees.
        Useful.ChangeTransformLocalEulers(Flaps, Useful.ElemName.Z, -aircraft.FlapsPosition * aircraft.FlapsMaxAngle);
    }
    #endregion
}
