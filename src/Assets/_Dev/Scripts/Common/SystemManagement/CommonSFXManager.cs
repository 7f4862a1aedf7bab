/*
 * Plays named sound effects from a configured list and drives a low-pass "inside" filter on an
 * audio mixer. PlaySoundEffect parses a text request, finds the matching clip and hands it to
 * Useful.PlayOneSoundEffect. For the filter, TrySetInsideAttenuation calls store a target for the
 * current frame, and LateUpdate applies it through RefreshInsideAttenuation. Each refresh then
 * clears the target, so callers must repeat their request every frame to keep or move the effect.
 * Awake registers the instance as Useful.UseSFXManager.
 */
using UnityEngine;
using UnityEngine.Audio;

public class CommonSFXManager : MonoBehaviour
{
#region Serialized fields

    /// <summary>
    /// Per-clip defaults; Volume and Pitch are used only when a request leaves them out, and
    /// MinDist and MaxDist are always passed on.
    /// </summary>
    [System.Serializable]
    public sealed class SFX
    {
        public AudioClip Clip;
        public float Volume = 1f;
        public float Pitch = 1f;
        public float MinDist = 20f;
        public float MaxDist = 200f;
    }

    public SFX[] SoundEffects;

    [Space(8)]
    public AudioMixer InsideAttenuationMixer;

    /// <summary>
    /// Cutoff reached at full inside attenuation (lerp value 1), compared with RegularFreq at 0.
    /// </summary>
    public float InsideLowPassFreq = 1000f;

#endregion

#region Non-serialized fields

    private const float RegularFreq = 22000f;

    private AudioMixerGroup insideMixerGroup;

    /// <summary>0 - no LowPass effect; 1 - maximum LowPass effect</summary>
    private float crtLerpInsideFreq;
    /// <summary>
    /// -1 marks "no request this frame", and RefreshInsideAttenuation then leaves the filter
    /// unchanged.
    /// </summary>
    private float nextLerpInsideFreq = -1f;
    private float nextChangePerSecond = -1f;

#endregion

#region Exposed properties

    /// <summary>
    /// Finds the first mixer group matching "Master" on first use and caches it.
    /// </summary>
    public AudioMixerGroup InsideMixerGroup
    {
        get
        {
            if (insideMixerGroup == null)
            {
                insideMixerGroup = InsideAttenuationMixer.FindMatchingGroups("Master")[0];
            }

            return insideMixerGroup;
        }
    }

#endregion

#region Event processing methods

    //-----------------------------------
    private void Awake()
    {
        Useful.UseSFXManager = this;
    }

    // after the frame's TrySetInsideAttenuation calls
    private void LateUpdate()
    {
        RefreshInsideAttenuation();
    }

#endregion

#region Other methods

    //--------------------------------------------------------------
    public void PlaySoundEffect(string sfxParams, GameObject parentObj = null, Vector3 localPos = default(Vector3))
    {
        // Tokens in order are the clip name, volume, pitch and delay; any later tokens are
        // ignored.
        string[] parameters = sfxParams.Split(Useful.SeparatorChars, System.StringSplitOptions.RemoveEmptyEntries);
        SFX sfx = null;
        float volume = -1f;
        float pitch = -1f;
        float delay = 0f;

        for (int i = 0; i < parameters.Length; i++)
        {
            if (i == 0)
            {
                // Matches by clip asset name, taking the first match; if nothing matches, sfx
                // stays null and nothing plays.
                sfx = System.Array.Find(SoundEffects, (SFX sfxCrt) => (sfxCrt.Clip.name == parameters[i]));
            }
            else
            {
                float value = Useful.TryParseFloat(parameters[i]);

                if (i == 1)
                {
                    volume = value;
                }
                else if (i == 2)
                {
                    pitch = value;
                }
                else if (i == 3)
                {
                    delay = value;
                }
            }
        }

        // A parsed value that is negative also counts as unspecified here, so "-1" for volume
        // falls back to sfx.Volume.
        if (sfx != null)
        {
            //
            // If volume and pitch are unespecified (undefined by parameters, i.e. they are negative values),
            // set defaults from SFX
            if (volume < 0)
            {
                volume = sfx.Volume;
            }

            if (pitch < 0)
            {
                pitch = sfx.Pitch;
            }

            //---
            if (parentObj == null)
            {
                // With no parent given, the sound is attached to this manager's object at
                // localPos.
                parentObj = gameObject;
            }

            Useful.PlayOneSoundEffect(sfx.Clip, parentObj, localPos, volume, pitch, -99f, 0f, sfx.MinDist, sfx.MaxDist, delay);
        }
    }

    /// <summary>
    /// Modify the lerpInside property of this AudioMixeron the next frame if its value is larger than the current one
    /// and the receiver is still active
    /// </summary>
    //-----------------------------------------
    public void TrySetInsideAttenuation(float lerpInside, float changePerSecond = 0)
    {
        //
        // Do not allow the caller to decrease the lerp value. If this is needed, use RestoreCrtLerpInsideFreq
        if (nextLerpInsideFreq < lerpInside)
        {
            // Only the largest request in a frame wins, so several overlapping sources leave the
            // filter at the strongest one.
            nextLerpInsideFreq = lerpInside;
            if (nextChangePerSecond != 0)
            {
                nextChangePerSecond = changePerSecond;
            }
        }
    }

    /// <summary>See TrySetInsideAttenuation(float, float)</summary>
    //-----------------------------------------
    public void TrySetInsideAttenuation(bool isInside)
    {
        // Overrides any earlier request this frame, even a larger one, and a rate of 0 makes the
        // change instant.
        nextLerpInsideFreq = isInside ? 1 : 0;
        nextChangePerSecond = 0;
    }

    //------------------------------------
    public void RefreshInsideAttenuation()
    {
        // The current value is kept only while no request arrives; it holds between frames because
        // it is never reset.
        if (crtLerpInsideFreq != nextLerpInsideFreq && nextLerpInsideFreq >= 0)
        {
            if (nextChangePerSecond > 0)
            {
                // Turns the per-second rate into this frame's step. For example, from 0 toward 1
                // at rate 2 with a delta of 0.1, the step is 0.2, so the value becomes 0.2.
                nextChangePerSecond *= Useful.RealDT;
                float diff = nextLerpInsideFreq - crtLerpInsideFreq;
                float sign = Mathf.Sign(diff);
                if (sign * diff > nextChangePerSecond)
                {
                    crtLerpInsideFreq += sign * nextChangePerSecond;
                }
                else
                {
                    crtLerpInsideFreq = nextLerpInsideFreq;
                }
            }
            else
            {
                crtLerpInsideFreq = nextLerpInsideFreq;
            }

            // At 0.2, for example, Lerp(22000, 1000, 0.2) gives 17800 Hz.
            float lowPassFreq = Mathf.Lerp(RegularFreq, InsideLowPassFreq, crtLerpInsideFreq);
            InsideAttenuationMixer.SetFloat("LowPassFreq", lowPassFreq);
        }

        // Clears the request so the next frame starts with no target.
        nextLerpInsideFreq = -1f;
        nextChangePerSecond = -1f;
    }

#endregion
}
