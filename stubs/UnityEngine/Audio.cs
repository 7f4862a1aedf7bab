// Stand-in for Unity's audio (AudioSource, AudioClip, AudioMixer, AudioMixerGroup): nothing is heard, a source plays for its clip's length.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        int samples, frequency;

        AudioClip()
        {
        }

        public float length { get { return (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The channels and stream arguments are ignored here; Unity's clip keeps its channel
            // count.
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> all = new List<AudioSource>();

        public AudioClip clip;
        public bool loop;
        public float volume = 1f, pitch = 1f, panStereo, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        [System.NonSerialized]
        float time;
        [System.NonSerialized]
        float delay;
        [System.NonSerialized]
        bool playing;

        public AudioSource()
        {
            all.Add(this);
        }

        public bool isPlaying { get { return playing; } }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            playing = clip != null;
            this.delay = delay;
            time = 0f;
        }

        public void Stop()
        {
            playing = false;
            time = 0f;
        }

        // Called by EngineLoop once a frame, after Update. The pitch is the playing speed.
        internal static void Advance(float dt)
        {
            for (int i = all.Count - 1; i >= 0; i--)
            {
                AudioSource src = all[i];
                if (src == null)
                    all.RemoveAt(i);
                else if (src.playing && src.enabled && src.gameObject.activeInHierarchy)
                {
                    if (src.delay > 0f)
                        src.delay -= dt;
                    else
                        src.time += dt * Mathf.Abs(src.pitch);
                    if (src.time >= src.clip.length)
                    {
                        if (src.loop)
                            src.time = Mathf.Repeat(src.time, src.clip.length);
                        else
                            src.Stop();
                    }
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        [System.NonSerialized]
        AudioMixerGroup[] groups;
        [System.NonSerialized]
        Dictionary<string, float> floats = new Dictionary<string, float>();

        // Every mixer has its "Master" group.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (groups == null)
                groups = new[] { new AudioMixerGroup { name = "Master" } };
            return System.Array.FindAll(groups, g => g.name.Contains(subPath));
        }

        public bool SetFloat(string name, float value)
        {
            // Any name is stored and true is always returned, while Unity's SetFloat returns false
            // for a name that is not an exposed parameter of the mixer.
            floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return floats.TryGetValue(name, out value); }
    }
}
