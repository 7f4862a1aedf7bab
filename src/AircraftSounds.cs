/*
 * Gives each engine of the AircraftPhysics on the same object its own looping source, started
 * silent at the lowest pitch, then sets every source's pitch and volume each frame from that
 * engine's share of full RPM. Doppler can be toggled at any time: the choice is stored and applied
 * once the sources exist.
 */
using UnityEngine;

// The engines' sounds: one looping source at each engine, its pitch and volume following the RPM.
public class AircraftSounds : MonoBehaviour
{
    public AudioClip EngineClip;
    [Range(0, 1)]
    public float EngineMaxVolume = 0.8f;
    public float EngineMinPitch = 0.3f;
    public float EngineMaxPitch = 1.2f;
    public float MinDist = 20f;
    public float MaxDist = 800f;

    private AircraftPhysics aircraft;
    private AudioSource[] engineSources;
    private bool doppler;


    void Start()
    {
        aircraft = GetComponent<AircraftPhysics>();
        // One source per engine, kept in the same order as aircraft.Engines, so Update can pair
        // them by index.
        engineSources = new AudioSource[aircraft.Engines.Length];
        for (int i = 0; i < engineSources.Length; i++)
        {
            // Created at volume 0 and EngineMinPitch so nothing is heard before the first Update
            // sets both from the RPM.
            engineSources[i] = Useful.AddSoundEffect(aircraft.Engines[i].Trans.gameObject, EngineClip, true, 0f, EngineMinPitch, false,
                                                     -99f, 0f, MinDist, MaxDist);
            engineSources[i].Play();
        }
        // A doppler choice made before Start only set the flag, since engineSources was still
        // null; it is applied to the new sources here.
        EnableDisableDoppler(doppler);
    }

    void OnDestroy()
    {
        // Null when the component is destroyed before its Start ran.
        if (engineSources != null)
        {
            foreach (AudioSource source in engineSources)
                Useful.RemoveSoundSource(source);
        }
    }

    void Update()
    {
        for (int i = 0; i < engineSources.Length; i++)
        {
            // For example, an engine at half of EngineFullRPM gets pitch Lerp(0.3, 1.2, 0.5) =
            // 0.75 and volume 0.8 × 0.5 = 0.4 with the default settings.
            float rpmShare = aircraft.Engines[i].RPM / aircraft.EngineFullRPM;
            engineSources[i].pitch = Mathf.Lerp(EngineMinPitch, EngineMaxPitch, rpmShare);
            Useful.ChangeSoundSourceVolumeSelf(engineSources[i], EngineMaxVolume * rpmShare);
        }
    }

    // Doppler effect on the engines' sounds
    public void EnableDisableDoppler(bool enable)
    {
        doppler = enable;
        if (engineSources != null)
        {
            foreach (AudioSource source in engineSources)
                source.dopplerLevel = enable ? 1f : 0f;
        }
    }
}
