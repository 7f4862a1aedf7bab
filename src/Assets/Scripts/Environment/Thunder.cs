/*
 * Plays one thunder clip after a delay based on distance, then removes itself. InitThunder
 * attaches the object to the temporary mission object and sets up the audio source. Update counts
 * down the delay, starts playback and destroys the object once the sound stops. OnDestroy releases
 * the sound source.
 */
using UnityEngine;

public class Thunder : MonoBehaviour
{
  AudioSource audioSource;
  float delay;

  /// <summary>
  /// Treats sound as travelling 4000 units per second.
  /// </summary>
  const float ArcadeSpeedOfSoundInv = 1f / 4000f; // orice ar fi

  public void InitThunder(TimeWeatherManager.ThunderSound thunderSound, int distFactor, int sideFactor, float range)
  {
    GameObject tempMissionObject = Useful.UseTempMissionObject;

    if(tempMissionObject != null)
    {
      transform.parent = tempMissionObject.transform;

      // Each step of distance beyond the clip's own DistFactor lowers volume by 0.1 and pitch by
      // 0.25. For example, distFactor 3 against 1 gives volume 0.8 and pitch 0.5.
      float volume = 1f - 0.1f * (distFactor - thunderSound.DistFactor);
      float pitch = 1f - 0.25f * (distFactor - thunderSound.DistFactor);
      float bal = 0.25f * (sideFactor - thunderSound.SideFactor);

      audioSource = gameObject.AddSoundEffect(thunderSound.Clip, false, thunderSound.Volume * volume, pitch, false, bal, 99);
      audioSource.outputAudioMixerGroup = Useful.UseSFXManager.InsideMixerGroup;

      // The delay is travel time minus the clip's build-up time, never below zero. For example,
      // range 8000 gives 2 s minus the build-up.
      delay = Mathf.Max(0f, range * ArcadeSpeedOfSoundInv - thunderSound.BuildupTime);
    } else
    {
        Debug.Log("NoTempParent");
      // Without a parent the object is destroyed at once, and audioSource stays null, so Update
      // does nothing.
      Destroy(gameObject);
    }
  }

  void OnDestroy()
  {
    if(audioSource != null)
    {
      Useful.RemoveSoundSource(audioSource);
      audioSource = null;
    }
  }

  private void Update()
  {
    if (audioSource == null) return;

    if (delay >= 0)
    {
      delay -= Time.deltaTime;
      // Crossing below zero triggers Play exactly once; after that the else branch waits for
      // playback to end.
      if (delay < 0)
      {
        audioSource.Play();
      }
    }
    else if(!audioSource.isPlaying)
    {
      Destroy(gameObject);
    }
  }
}
