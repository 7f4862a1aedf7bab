#region Using Directives

using UnityEngine;

#endregion

public class ScreenGYRO : ScreenCockpit 
{
    #region Serialized Variables

    public float GyroTapeMaxMoveIntervals = 3;
    public int GyroTapeValPerInterval = 10;
    public int GyroTapeTextMidLineIdx = 5;

    [Space(5)]
    public Transform Gyro;
    public UILabel GyroTape;
    public Transform GyroGround;

    #endregion

    #region Private Variables

    AircraftPhysics aircraft;

    string specialCharTape;

    float maxValGyroTape;
    float factorGyroTape;   // To convert pitch to movement

    float maxDispGyroGround;

    private string charSequenceLines;
    private string charSequenceInterLines;
    private string charSequenceGyroHorizon;

    #endregion

    #region Methods

    public override void ExplicitInit(PhysSystem physSystem)
    {
        base.ExplicitInit(physSystem);
        aircraft = physSystem as AircraftPhysics;

        // The first character of the tape label's text becomes the mark glyph, so the label must
        // not start empty.
        specialCharTape = GyroTape.text[0].ToString();
        maxValGyroTape = GyroTapeValPerInterval * GyroTapeMaxMoveIntervals;
        // Converts degrees of pitch into tape offset; e.g. scale 10 with 3 intervals of 10 gives
        // (10 * 3 * 2 - 1) / 30, about 1.97 per degree.
        factorGyroTape = (GyroTape.transform.localScale.y * GyroTapeMaxMoveIntervals * 2 - 1) / maxValGyroTape;
        maxDispGyroGround = GyroGround.localScale.y * 0.5f;

        // Three characters per intermediate line
        sb.Remove(0, sb.Length);    sb.Append(specialCharTape); sb.Append(specialCharTape); sb.Append(specialCharTape);
        charSequenceLines = sb.ToString();

        // Just one character per intermediate line
        sb.Remove(0, sb.Length); sb.Append(specialCharTape);
        charSequenceInterLines = sb.ToString();

        sb.Remove(0, sb.Length);
        // 12 characters for the gyro horizon line
        sb.Append(specialCharTape); sb.Append(specialCharTape); sb.Append(specialCharTape);
        sb.Append(specialCharTape); sb.Append(specialCharTape); sb.Append(specialCharTape);
        sb.Append(specialCharTape); sb.Append(specialCharTape); sb.Append(specialCharTape);
        sb.Append(specialCharTape); sb.Append(specialCharTape); sb.Append(specialCharTape);

        charSequenceGyroHorizon = sb.ToString();
    }

    private void Update() 
	{
        float pitchD = -aircraft.PitchAngle * Useful.RadiansToDeg; // The aircraft physics system is left handed in Unity, need to negate a positive pitch value
        float rollD = aircraft.RollAngle * Useful.RadiansToDeg; // The gyro seems to be also in a left handed system, so we don't need to negate

        // Gyro Tape
        float signPitch = Mathf.Sign(pitchD);
        // Wraps pitch inside plus or minus maxValGyroTape and keeps its sign; e.g. with 30, pitch
        // -47 gives -17, so the tape only ever moves by the remainder.
        float moveGyro = signPitch * ((signPitch * pitchD) % maxValGyroTape);
        float dispGyro = moveGyro * factorGyroTape;
        Useful.ChangeTransformLocalPos(GyroTape.transform, Useful.ElemName.Y, -dispGyro);
        sb.Remove(0, sb.Length);    // Reset string builder
        // The value at the mid line once the wrapped remainder is removed; e.g. -47 - (-17) = -30.
        int iPitchD = (int)(pitchD - moveGyro);
        int iLine;
        int tapeVals = GyroTapeValPerInterval;
        // Writes values from +mid intervals down to -(mid - 1) intervals, top to bottom; the final
        // call adds -mid intervals without a trailing newline.
        for (iLine = 0; iLine < GyroTapeTextMidLineIdx * 2; iLine++)
            AppendGyroTextLine(iPitchD + (GyroTapeTextMidLineIdx - iLine) * tapeVals);
        AppendGyroTextLine(iPitchD + (-GyroTapeTextMidLineIdx) * tapeVals, true);
        GyroTape.text = sb.ToString();

        // Gyro Circle
        Useful.ChangeTransformLocalEulers(Gyro, Useful.ElemName.Z, rollD);

        // Gyro Ground
        dispGyro = -pitchD * factorGyroTape; // Avoids problems with switching to the equivalent gyro angle
        // Keeps the ground within half its own height either way.
        Useful.ChangeTransformLocalPos(GyroGround, Useful.ElemName.Y,
                Mathf.Clamp(dispGyro, -maxDispGyroGround, maxDispGyroGround));
    }

    private void AppendGyroTextLine(int iVal, bool lastOne = false)
    {
        string charTape;
        // Create PITCH text line
        if (iVal != 0)
        {
            int sign = iVal.Sign();
            int absVal = iVal * sign;
            if (absVal > 90)
            {
                // Ex: iVal 120;  => sign(120) = 1; absVal: 120*1 = 120; 120 > 90; absVal = 180 - 120 = 60; iVal = sign*(180 - 120) = 1*60 = 60
                // Ex: iVal -120; => sign(-120) = -1; absVal -120 * -1 = 120; 120 > 90; absVal = 180 - 120 = 60; iVal = sign*(180 - 120) = -1*60 = -60
                absVal = 180 - absVal;
                iVal = sign * absVal;
            }
            // Number with special character of line on each side
            charTape = absVal.ToString();
            // Only the magnitude is printed, so +20 and -20 share the same text and differ only by
            // position on the tape.
            sb.Append(charTape);
            sb.Append(charSequenceLines);
        }
        else
        {
            // Horizon line with no number, special char tape only
            charTape = charSequenceGyroHorizon;
        }

        // Append with new line or at horizon if last one
        if (!lastOne)
        {
            // Every value line is followed by a single-mark line, so values and intermediate marks
            // alternate.
            sb.AppendLine(charTape);
            sb.AppendLine(charSequenceInterLines);
        }
        else
            sb.Append(charTape);
    }

    #endregion
}
