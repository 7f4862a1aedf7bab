// Stand-in for Unity's legacy Animation: named clips with a length, whose states' time runs by speed while playing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        // Stand-in: the length is set by the host (Unity computes it from the curves).
        public float length { get; set; }
    }

    public class AnimationState
    {
        public readonly string name;
        readonly AnimationClip clip;
        public float time;
        public float speed = 1f;
        public int layer;
        internal bool playing;

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public float length { get { return clip.length; } }
    }

    public class Animation : Behaviour
    {
        static readonly List<Animation> all = new List<Animation>();

        List<AnimationClip> clips = new List<AnimationClip>();
        List<string> clipNames = new List<string>();
        [System.NonSerialized]
        List<AnimationState> states;

        public Animation()
        {
            all.Add(this);
        }

        List<AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new List<AnimationState>();
                    for (int i = 0; i < clips.Count; i++)
                        states.Add(new AnimationState(clips[i], clipNames[i]));
                }
                return states;
            }
        }

        public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            clips.Add(clip);
            clipNames.Add(newName);
            if (states != null)
                states.Add(new AnimationState(clip, newName));
        }

        // As Unity's PlayMode.StopSameLayer: the other states of the layer stop and rewind; time is kept.
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
                return false;
            foreach (AnimationState s in States)
                if (s != state && s.layer == state.layer && s.playing)
                {
                    s.playing = false;
                    s.time = 0f;
                }
            state.playing = true;
            return true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.playing;
        }

        // Called by EngineLoop once a frame, after Update.
        internal static void Advance(float dt)
        {
            for (int i = all.Count - 1; i >= 0; i--)
            {
                Animation anim = all[i];
                if (anim == null)
                    all.RemoveAt(i);
                else if (anim.enabled && anim.gameObject.activeInHierarchy && anim.states != null)
                    foreach (AnimationState s in anim.states)
                        if (s.playing)
                        {
                            s.time += s.speed * dt;
                            if ((s.speed > 0f && s.time >= s.length) || (s.speed < 0f && s.time <= 0f))
                            {
                                // There is no wrapMode here, so every clip plays once and ends
                                // clamped with its time kept at the end, or at 0 when running
                                // backwards; Unity's WrapMode.Once instead stops the clip and
                                // resets its time to the start.
                                s.time = Mathf.Clamp(s.time, 0f, s.length);
                                s.playing = false;
                            }
                        }
            }
        }
    }
}
