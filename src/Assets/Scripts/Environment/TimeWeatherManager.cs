using UnityEngine;
using System;

/// <summary>
/// Time of day and weather: presets, light, wind, lightning.
/// </summary>
public class TimeWeatherManager : MonoBehaviour
{
    public enum Season
    {
        SpringSummer,
        Autumn,
        Winter
    }

    [Serializable]
    public class ThunderSound
    {
        public AudioClip Clip;
        public float Volume;
        public float BuildupTime;   // subtracted from the sound's travel delay
        public int DistFactor;      // pitch and volume drop per step of distance above it
        public int SideFactor;      // stereo balance around it
    }

    [Serializable]
    public class WeatherPreset
    {
        public int UniqueId;
        public float FogDensity;
        public float Lightning;     // frequency
        public Vector3 WindForce;   // magnitude 1..10

        public float GetWindStrengthNormalized()
        {
            return Mathf.Clamp01((WindForce.magnitude - 1f) / 9f);
        }

        public float GetWindHeading()
        {
            float heading = Mathf.Atan2(WindForce.x, WindForce.z) * Useful.ConvRadToDeg;
            return heading < 0 ? heading + 360f : heading;
        }
    }

    [Serializable]
    public class TimeOfDayPreset
    {
        public int UniqueId;
        public float LightIntensity;    // of the sun: 0 night .. 1 day
        public Vector3 SunEulers;
    }

    public WeatherPreset[] WeatherPresets;
    public TimeOfDayPreset[] TimeOfDayPresets;
    public Light Sun;
    public float LowLightingBelow = 0.35f;      // perceived light under which lights are needed
    public float WeatherChangeTime = 20f;       // seconds for a weather not applied immediately
    public ThunderSound[] ThunderSounds;        // by DistFactor, growing
    public float LightningPeriod = 10f;         // mean seconds between strikes at frequency 1
    public float LightningMinRange = 1000f;
    public float LightningMaxRange = 8000f;
    public float LightningDistStep = 2000f;     // meters a step of distance (ThunderSound.DistFactor)

    private Vector3 windForce;
    private float weatherChangeLeft;
    private float nextStrikeLeft;


    public TimeOfDayPreset CrtTimeOfDay { get; private set; }
    public WeatherPreset CrtWeather { get; private set; }

    public bool LowLighting
    {
        get { return PerceivedLightIntens < LowLightingBelow; }
    }

    public float PerceivedLightIntens   // 0 night .. 1 day
    {
        get { return Sun.intensity; }
    }

    public Vector3 WindForceVector
    {
        get { return windForce; }
    }


    void Awake()
    {
        Useful.UseTimeWeatherMng = this;
    }

    public WeatherPreset GetWeatherPreset(int uniqueId)
    {
        return Array.Find(WeatherPresets, p => p.UniqueId == uniqueId);
    }

    public void ApplyTimeOfDayPreset(int presetId)
    {
        CrtTimeOfDay = Array.Find(TimeOfDayPresets, p => p.UniqueId == presetId);
        Sun.intensity = CrtTimeOfDay.LightIntensity;
        Sun.transform.rotation = Quaternion.Euler(CrtTimeOfDay.SunEulers);
    }

    // its fog and wind, at once or over WeatherChangeTime
    public void ApplyWeatherPreset(int presetId, bool immediate)
    {
        CrtWeather = GetWeatherPreset(presetId);
        weatherChangeLeft = immediate ? 0f : WeatherChangeTime;
        if (immediate)
            ChangeWeather(1f);
    }

    void Update()
    {
        if (CrtWeather != null && CrtWeather.Lightning > 0f)
            UpdateLightning();
        if (weatherChangeLeft <= 0f)
            return;
        ChangeWeather(Mathf.Min(1f, Time.deltaTime / weatherChangeLeft));
        weatherChangeLeft -= Time.deltaTime;
    }

    // a strike now and then, its thunder heard from its distance and side
    void UpdateLightning()
    {
        nextStrikeLeft -= Time.deltaTime;
        if (nextStrikeLeft > 0f)
            return;
        nextStrikeLeft = UnityEngine.Random.Range(0.5f, 1.5f) * LightningPeriod / CrtWeather.Lightning;
        float range = UnityEngine.Random.Range(LightningMinRange, LightningMaxRange);
        int distFactor = Mathf.FloorToInt(range / LightningDistStep);
        ThunderSound sound = ThunderSounds[0];
        foreach (ThunderSound ts in ThunderSounds)
        {
            if (ts.DistFactor <= distFactor)
                sound = ts;
        }
        Thunder thunder = new GameObject("Thunder").AddComponent<Thunder>();
        thunder.InitThunder(sound, distFactor, UnityEngine.Random.Range(-2, 3), range);
    }

    void ChangeWeather(float share)
    {
        windForce = Vector3.Lerp(windForce, CrtWeather.WindForce, share);
        RenderSettings.fogDensity = Mathf.Lerp(RenderSettings.fogDensity, CrtWeather.FogDensity, share);
        RenderSettings.fog = RenderSettings.fogDensity > 0f;
    }
}
