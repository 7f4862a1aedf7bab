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

    public WeatherPreset[] WeatherPresets;


    public bool LowLighting
    {
        get { throw new NotImplementedException(); }
    }

    public float PerceivedLightIntens   // 0 night .. 1 day
    {
        get { throw new NotImplementedException(); }
    }

    public Vector3 WindForceVector
    {
        get { throw new NotImplementedException(); }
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
        throw new NotImplementedException();
    }

    public void ApplyWeatherPreset(int presetId, bool immediate)
    {
        throw new NotImplementedException();
    }
}
