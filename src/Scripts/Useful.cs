/*
 * Static helpers shared across the game: physical constants and unit conversions, layer numbers,
 * global input settings, and references to the scene's managers that are assigned from outside.
 * Alongside these are vector and transform edits by component mask, number and string parsing,
 * steering from a joystick or device tilt, and audio source helpers. Several members read those
 * static manager references (UseWorldContainer, UseMissionsMng, UseGamePanel, UseUIManager,
 * UseSFXManager), so they need them assigned before the first call.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Useful
{
#region Nested types

    public enum ElemName
    {
        /// <summary>
        /// Each axis is its own bit, so combined values select several components; ChangeVector3
        /// tests the bits in the order X, Y, Z.
        /// </summary>
        X = 1,
        Y = 2,
        Z = 4,
        XY = X | Y,
        XZ = X | Z
    }

    public enum ColorElemName
    {
        A
    }

    [Flags]
    public enum MobileControlMethod
    {
        Tilt = 1,
        Circular = 2,
        TiltAndCircular = Tilt | Circular
    }

    public static class LimitationMask
    {
        public const LimitedControl AutoBrakesAlways = LimitedControl.ForceStop;
    }

    // function called by name on a target object; Name marks a slot reserved in the inspector
    [Serializable]
    public class EventReceivers
    {
        public string Name;
        public GameObject Target;
        public string FunctionName;

        public void SetObjectAndFunc(GameObject target, string functionName)
        {
            Target = target;
            FunctionName = functionName;
        }

        public void SendMessage(object arg, GameObject sender)
        {
            if (Target == null) return;

            // With no argument the function is called without a parameter; DontRequireReceiver
            // means a target without that function raises no error.
            if (arg == null)
                Target.SendMessage(FunctionName, SendMessageOptions.DontRequireReceiver);
            else
                Target.SendMessage(FunctionName, arg, SendMessageOptions.DontRequireReceiver);
        }
    }

    // running mean over the last (about) maxPoints values
    public class AveragerVector3
    {
        public Vector3 CrtAverage { get; set; }
        public int CrtNumDataPoints { get; set; }

        public void AddDataPoint(Vector3 value, int maxPoints)
        {
            if (CrtNumDataPoints < maxPoints) CrtNumDataPoints++;
            // Incremental mean: the count rises to maxPoints and then stays, so every later value
            // moves the mean by a fixed 1/maxPoints of its difference and older values fade out
            // gradually rather than being dropped. Example with maxPoints 4: adding 4 then 8 gives
            // count 1, mean 4, then count 2, mean 4 + (8 - 4) / 2 = 6.
            CrtAverage += (value - CrtAverage) / CrtNumDataPoints;
        }
    }

#endregion

#region Constants, layers

    public const float Gravity = 9.81f;
    public const float WaterDensity = 1000f;    // kg/m3: the bodies' masses are in kg
    public const float Epsilon = 0.0001f;
    public const float ConvKmHToMS = 1f / 3.6f;
    public const float KmHToMpS = ConvKmHToMS;
    public const float ConvMSToKmH = 3.6f;
    public const float ConvRadToDeg = 57.29578f;
    public const float RadiansToDeg = ConvRadToDeg;
    public const float ConvDegToRad = 0.01745329f;

    public static readonly char[] SeparatorChars = { ';', '|', ' ', ':' };
    public static readonly char[] SeparatorSpace = { ' ' };

    public const int WaterLayer = 4;
    public const int AircraftLayer = 8;
    public const int VehiclesLayer = 9;
    public const int PersonsLayer = 10;
    public const int ProxyCollidersLayer = 11;
    public const int WrecksLayer = 12;
    public const int StructuresLayer = 13;
    public const int TerrainsLayer = 14;
    public const int NearRenderLayer = 15;
    /// <summary>
    /// Layer mask with bits 14, 13 and 4 set, for casts against terrain, structures and water only.
    /// </summary>
    public const int MaskEnviro = (1 << TerrainsLayer) | (1 << StructuresLayer) | (1 << WaterLayer);

#endregion

#region Settings and singletons

    public static bool UseTouchControls;
    public static MobileControlMethod SteerInputType;
    public static MobileControlMethod PitchOutputType;
    public static bool SteerDependsOnSpeed;
    public static bool SteerSmooth;
    public static bool IsTiltCalibrated;
    public static float MoveSensitivity;
    public static float RotateSensitivity;
    public static bool IsRenderingInTexture;

    public static FollowCams UseFollowCams;
    public static PanelGame UseGamePanel;
    public static CommonSFXManager UseSFXManager;
    public static DamagedPartsManager UseDamagedPartsMng;
    public static PathsManager UsePathsManager;
    public static HeightGrid UseHeightGrid;
    public static WorldContainer UseWorldContainer;
    public static TimeWeatherManager UseTimeWeatherMng;
    public static MissionsManager UseMissionsMng;
    public static UIManager UseUIManager;
    public static Mission UseCrtMission;
    public static AmmoTargetsManager UseAmmoTargetsMng;
    public static MatManager UseMatManager;

    public static GameObject UseTempMissionObject
    {
        get { return UseMissionsMng.TempMissionObject; }
    }

    public static Transform UseTempMissionTransform
    {
        get
        {
            GameObject missionObject = UseTempMissionObject;
            return (missionObject != null) ? missionObject.transform : null;
        }
    }

    public static float UseOriginY
    {
        // Heights above the world's origin are a position's y minus this value.
        get { return UseWorldContainer.Origin.y; }
    }

    public const float FlickerRate = 2f;    // flashes a second

    public static bool FlickerOn
    {
        // With FlickerRate 2 the cycle lasts 0.5 s, and this is true for its first 0.25 s.
        get { return Mathf.Repeat(Time.time * FlickerRate, 1f) < 0.5f; }
    }

    public static float FlickerAnim     // 0..1..0, twice as fast
    {
        // A triangle wave between 0 and 1: Repeat(t * 4, 2) - 1 runs from -1 to 1 and its absolute
        // value falls and rises once every 0.5 s.
        get { return Mathf.Abs(Mathf.Repeat(Time.time * FlickerRate * 2f, 2f) - 1f); }
    }

    public static float RealDT          // the frame's time, unscaled (it goes on while paused)
    {
        get { return Time.unscaledDeltaTime; }
    }

#endregion

#region Vectors, transforms, colours

    public static Vector3 ChangeVector3(Vector3 v, ElemName which, params float[] values)
    {
        int i = 0;
        // Values are consumed in the order of the set bits: for XZ, values[0] goes to x and
        // values[1] to z, so callers pass exactly one value per selected component.
        if ((which & ElemName.X) != 0) v.x = values[i++];
        if ((which & ElemName.Y) != 0) v.y = values[i++];
        if ((which & ElemName.Z) != 0) v.z = values[i];
        return v;
    }

    public static void ChangeTransformLocalPos(Transform t, ElemName which, params float[] values)
    {
        t.localPosition = ChangeVector3(t.localPosition, which, values);
    }

    public static void ChangeTransformLocalEulers(Transform t, ElemName which, params float[] values)
    {
        // Only the selected angles are replaced; the others keep the values Unity reads back from
        // localEulerAngles.
        t.localEulerAngles = ChangeVector3(t.localEulerAngles, which, values);
    }

    public static void ChangeTransformLocalScale(Transform t, ElemName which, params float[] values)
    {
        t.localScale = ChangeVector3(t.localScale, which, values);
    }

    public static Color ChangeColorElements(Color c, ColorElemName which, float value)
    {
        // Only alpha exists in ColorElemName, so which is not read.
        c.a = value;
        return c;
    }

    public static Vector3 GetPlanarVector(Vector3 v, bool normalize = false)
    {
        v.y = 0f;
        return normalize ? v.normalized : v;
    }

    public static Vector2 GetPlanarVector2D(Vector3 v, bool normalize)
    {
        Vector2 v2 = new Vector2(v.x, v.z);
        return normalize ? v2.normalized : v2;
    }

    public static float Cross2D(Vector2 a, Vector2 b)
    {
        // The z of the 3D cross product of (a.x, a.y, 0) and (b.x, b.y, 0).
        return a.x * b.y - a.y * b.x;
    }

    // yaw in degrees: positive turns forward (z) towards right (x)
    public static Vector3 RotateVectorInPlane(Vector3 v, float degrees)
    {
        return Quaternion.Euler(0f, degrees, 0f) * v;
    }

    // (x, y) taken as (x, z): positive degrees turn clockwise, as a yaw
    public static Vector2 RotateVector2D(Vector2 v, float degrees)
    {
        // Example: (0, 1) rotated by 90 gives (1, 0), as a yaw of 90 turns forward to the right.
        Vector3 r = RotateVectorInPlane(new Vector3(v.x, 0f, v.y), degrees);
        return new Vector2(r.x, r.z);
    }

    public static Vector3 TransformOutOfQuaternionSystem(Vector3 localPos, Vector3 origin, Quaternion rot)
    {
        return origin + rot * localPos;
    }

    // wraps into [min, min + 360)
    public static float ClampAngle(float angle, float min = 0f)
    {
        // Example: ClampAngle(370) = 370 - 360 * Floor(1.03) = 10; ClampAngle180(190) = 190 - 360
        // * Floor(370 / 360) = -170.
        return angle - 360f * Mathf.Floor((angle - min) / 360f);
    }

    public static float ClampAngle180(float angle)
    {
        return ClampAngle(angle, -180f);
    }

    public static float GetTraverseAngle(Transform t, Transform parent)
    {
        Vector3 dir = parent.InverseTransformDirection(t.forward);
        // Heading of t seen from parent, in -180..180 degrees: 0 straight ahead along parent's z,
        // positive towards its x.
        return Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
    }

    public static float GetElevationAngle(Transform t, Transform parent)
    {
        Vector3 dir = parent.InverseTransformDirection(t.forward);
        // Angle above the parent's horizontal plane, in -90..90 degrees, positive up.
        return Mathf.Atan2(dir.y, Mathf.Sqrt(dir.x * dir.x + dir.z * dir.z)) * Mathf.Rad2Deg;
    }

    // piecewise linear, graph sorted by x, held constant outside
    public static float GetOutputFromGraph(float x, Vector2[] graph)
    {
        // Example with graph (0, 0), (10, 100): x = 5 gives 50, x = -3 gives 0, x = 20 gives 100.
        // The graph needs at least one point.
        if (x <= graph[0].x) return graph[0].y;
        for (int i = 1; i < graph.Length; i++)
        {
            if (x <= graph[i].x)
                return Mathf.Lerp(graph[i - 1].y, graph[i].y, Mathf.InverseLerp(graph[i - 1].x, graph[i].x, x));
        }
        return graph[graph.Length - 1].y;
    }

#endregion

#region Numbers and strings

    public static bool IsOdd(int n)
    {
        return (n & 1) != 0;
    }

    /// <summary>
    /// Extension method: usable as n.Sign() on any int.
    /// </summary>
    public static int Sign(this int value)
    {
        return Math.Sign(value);
    }

    // 0 when not parsable
    public static float TryParseFloat(string s)
    {
        float f;
        // Parses with the current culture, and the out value is left 0 when parsing fails.
        float.TryParse(s, out f);
        return f;
    }

    public static int TryParseInt(string s)
    {
        int i;
        int.TryParse(s, out i);
        return i;
    }

    public static string TimeString(float seconds)
    {
        // The seconds are truncated first: 125.7 gives "2:05".
        int secs = (int)seconds;
        return string.Format("{0}:{1:00}", secs / 60, secs % 60);
    }

    // "{S<km/h>}" and "{D<km>}" in stats shown with their units
    public static string ReplaceSpeedAndFarDist(string stats)
    {
        // Only digit runs match, so "{S120}" becomes "120 KM/H"; other braces are left as they
        // are.
        stats = Regex.Replace(stats, @"\{S(\d+)\}", "$1 KM/H");
        return Regex.Replace(stats, @"\{D(\d+)\}", "$1 KM");
    }

#endregion

#region Game

    public static void FindAndSetReceiver(EventReceivers[] receivers, string slotName, GameObject target, string functionName)
    {
        foreach (EventReceivers receiver in receivers)
        {
            // Every slot with that name is set, not only the first one.
            if (receiver.Name == slotName)
                receiver.SetObjectAndFunc(target, functionName);
        }
    }

    public static void UseWarningMessage(WarningsDisplay.WarnType type)
    {
        UseGamePanel.WarnDisplay.OnDisplayWarning(type);
    }

    // the free-flight menu's custom item in use (for that controllable: its instance is named as its prefab)
    public static bool UseCustomItem(FFParamType item, GameObject controllable = null)
    {
        // Without a controllable, a null name is passed.
        return UseUIManager.FreeFlightMenu.IsCustomItemInUse(item, controllable != null ? controllable.name : null);
    }

#endregion

#region Steering input

    public const float MaxTiltSteer = 0.5f;         // sideways tilt (in g) steering fully
    public static Vector3 TiltCalibration;          // the device's acceleration when held at rest

    // steer -1..1 from a joystick's x (-1..1) or a sideways tilt; squared when steering smoothly
    public static float GetSteerOutput(float input, bool fromTilt = false)
    {
        // Example from tilt: 0.25 g / 0.5 = 0.5, and 1.0 g clamps to 1. SteerSmooth squares while
        // keeping the sign, so 0.5 becomes 0.25 and -0.5 becomes -0.25, softening small inputs.
        float steer = Mathf.Clamp(fromTilt ? input / MaxTiltSteer : input, -1f, 1f);
        return SteerSmooth ? steer * Mathf.Abs(steer) : steer;
    }

    // degrees the on-screen steering wheel (or a circular joystick) turns to steer fully
    public static float GetMaxSteeringWheelAngle()
    {
        return 90f;
    }

    // the device's tilt from its rest; with calibrate set, the current tilt becomes the rest (and calibrate is cleared)
    public static Vector3 GetCalibratedTilt(ref bool calibrate)
    {
        if (calibrate)
        {
            // The calibration stores the whole acceleration vector, so any later reading is
            // measured from this held position.
            TiltCalibration = Input.acceleration;
            IsTiltCalibrated = true;
            calibrate = false;
        }
        return Input.acceleration - TiltCalibration;
    }

#endregion

#region Sounds

    // A source on owner; pan -99 makes it a 3D sound, else it is panned in 2D. Played now if play.
    public static AudioSource AddSoundEffect(this GameObject owner, AudioClip clip, bool loop, float volume, float pitch,
                                             bool play, float pan, float option, float minDist = 1f, float maxDist = 500f)
    {
        AudioSource source = owner.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = loop;
        source.volume = volume;
        source.pitch = pitch;
        // The value -99 marks a fully 3D source with no stereo pan; any other pan gives a 2D
        // source panned by that value.
        source.spatialBlend = pan == -99f ? 1f : 0f;
        source.panStereo = pan == -99f ? 0f : pan;
        source.minDistance = minDist;
        source.maxDistance = maxDist;
        if (play)
            source.Play();
        return source;
    }

    public static void RemoveSoundSource(AudioSource source, GameObject owner = null)
    {
        // Destroy takes effect at the end of the current frame, so the source still exists until
        // then.
        UnityEngine.Object.Destroy(source);
    }

    public static void ChangeSoundSourceVolumeSelf(AudioSource source, float volume)
    {
        source.volume = volume;
    }

    public static float GetSoundSourceVolumeSelf(AudioSource source)
    {
        return source.volume;
    }

    public const string ClickButtonSFX = "ClickButton";     // CommonSFXManager's clip
    const string OneShotName = "OneShotSFX";

    // on a one-shot source under parent, a free one or a new one; pan -99: in 3D
    public static void PlayOneSoundEffect(AudioClip clip, GameObject parent, Vector3 localPos, float volume, float pitch,
                                          float pan, float option, float minDist, float maxDist, float delay)
    {
        // Searches inactive children too, and reuses any source under that name that is not
        // playing; a new child source is made only when none is free.
        AudioSource src = Array.Find(parent.GetComponentsInChildren<AudioSource>(true),
                                     s => !s.isPlaying && s.gameObject.name == OneShotName);
        if (src == null)
        {
            GameObject go = new GameObject(OneShotName);
            go.transform.parent = parent.transform;
            src = go.AddComponent<AudioSource>();
        }
        src.transform.localPosition = localPos;
        src.clip = clip;
        src.volume = volume;
        src.pitch = pitch;
        src.spatialBlend = (pan == -99f) ? 1f : 0f;
        src.panStereo = (pan == -99f) ? 0f : pan;
        src.minDistance = minDist;
        src.maxDistance = maxDist;
        // The delay is in seconds; the clip and settings above were set on a possibly reused
        // source, so all of them are overwritten each time.
        src.PlayDelayed(delay);
    }

    public static void PlayClickButtonSound()
    {
        // Plays the clip named by ClickButtonSFX through the SFX manager, which must already be
        // assigned.
        UseSFXManager.PlaySoundEffect(ClickButtonSFX);
    }

#endregion
}
