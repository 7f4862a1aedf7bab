using System.Text;
using UnityEngine;

// The HUD of an aircraft: a gyro tape (pitch lines turning with the roll), the speed, the altitude and the heading.
// It shows its own aircraft (a HUD inside an aircraft) or the one it is linked to.
public class HeadsUpDisplay : MonoBehaviour
{
    public GameObject HUDContainer;

    [Space(5.0f)]
    public float GyroTapeMaxMoveIntervals;
    public int GyroTapeValPerInterval;
    public int GyroTapeTextMidLineIdx;

    [Space(5.0f)]
    public Transform Gyro;          // turns with the roll
    public UILabel GyroTape;        // one pitch line per interval, moved with the pitch
    public UILabel SpeedLabel;      // km/h
    public UILabel AltitudeLabel;   // m
    public UILabel HeadingLabel;    // degrees

    private AircraftPhysics aircraft;
    private float tapeScale = 1.0f;
    private readonly StringBuilder sb = new StringBuilder(128);


    void Awake()
    {
        if (aircraft == null)       // not linked before it first became active
            aircraft = GetComponentInParent<AircraftPhysics>();
    }

    void LateUpdate()
    {
        if (aircraft == null || !HUDContainer.activeInHierarchy)
            return;

        float pitchD = -aircraft.PitchAngle * Useful.RadiansToDeg;
        Useful.ChangeTransformLocalEulers(Gyro, Useful.ElemName.Z, aircraft.RollAngle * Useful.RadiansToDeg);

        // lines of the intervals around the pitch; the tape moves over up to GyroTapeMaxMoveIntervals, then its
        // lines shift by as many
        int valPerInterval = GyroTapeValPerInterval;
        float move = pitchD % (valPerInterval * GyroTapeMaxMoveIntervals);
        int midVal = Mathf.RoundToInt(pitchD - move);
        sb.Remove(0, sb.Length);
        for (int iLine = -GyroTapeTextMidLineIdx; iLine <= GyroTapeTextMidLineIdx; iLine++)
        {
            if (iLine > -GyroTapeTextMidLineIdx)
                sb.Append('\n');
            sb.Append(midVal - iLine * valPerInterval);
        }
        GyroTape.text = sb.ToString();
        Useful.ChangeTransformLocalPos(GyroTape.transform, Useful.ElemName.Y, -move * tapeScale);

        SpeedLabel.text = (aircraft.Velo * Useful.ConvMSToKmH).ToString("F0");
        AltitudeLabel.text = (aircraft.Position.y - Useful.UseOriginY).ToString("F0");
        HeadingLabel.text = aircraft.Heading.ToString("F0");
    }

    public void SetGyroParams(float maxMoveIntervals, int valPerInterval, int textMidLineIdx, float scale)
    {
        GyroTapeMaxMoveIntervals = maxMoveIntervals;
        GyroTapeValPerInterval = valPerInterval;
        GyroTapeTextMidLineIdx = textMidLineIdx;
        tapeScale = scale;
        Gyro.localScale = Vector3.one * scale;
    }

    public void LinkToAircraft(AircraftPhysics aircraft)
    {
        this.aircraft = aircraft;
    }
}
