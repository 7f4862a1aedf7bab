// Stand-in-only: Unity's player loop, run by the host and the tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every frame advances exactly 1/60 s before timeScale, whatever real time passes, whereas
        /// Unity uses each frame's measured duration; at timeScale 1 with the 0.02 s fixed step,
        /// five fixed steps fall in every six frames.
        /// </summary>
        const float FrameTime = 1f / 60f;

        // The latest exceptions thrown by scripts' messages (and messages nobody received though required).
        public static readonly List<Exception> Errors = new List<Exception>();
        internal static int frameCount;
        static double clock, fixedClock;

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Frame();
        }

        // Fixed steps (FixedUpdate, physics), Update, coroutines, animations and sounds, LateUpdate, OnRenderObject,
        // then the destroys asked for.
        public static void Frame(Action taps = null)
        {
            frameCount++;
            Starts();
            clock += FrameTime * Time.timeScale;
            Time.deltaTime = Time.fixedDeltaTime;
            // There is no limit on fixed steps per frame, unlike Unity, which caps them by
            // Time.maximumDeltaTime.
            while (fixedClock + Time.fixedDeltaTime <= clock + 1e-6)
            {
                fixedClock += Time.fixedDeltaTime;
                Time.time = (float)fixedClock;
                Each("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.time = (float)clock;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.unscaledDeltaTime = FrameTime;
            Starts();
            taps?.Invoke();     // the host's taps, handled as Unity's input is, in Update
            Each("Update");
            foreach (MonoBehaviour b in Behaviours())
                foreach (Coroutine c in b.coroutines.ToArray())
                    if (c.frame != frameCount && !c.Run())
                        b.coroutines.Remove(c);
            Animation.Advance(Time.deltaTime);
            AudioSource.Advance(FrameTime);
            Each("LateUpdate");
            Each("OnRenderObject");
            Object.DestroyPending();
            Object.live.RemoveAll(c => c.destroyed);
            Input.EndFrame();
        }

        // Destroys every object and resets time, input, prefs, resources, physics and errors.
        public static void Reset()
        {
            foreach (Component c in Object.live.ToArray())
                if (c is Transform && c.transform.parent == null)
                    Object.DestroyImmediate(c.gameObject);
            Object.DestroyPending();
            Object.live.Clear();
            frameCount = 0;
            clock = fixedClock = 0;
            Time.time = 0;
            Time.deltaTime = FrameTime;
            Time.fixedDeltaTime = 0.02f;
            Time.timeScale = 1f;
            Input.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Physics.Reset();
            Errors.Clear();
        }

        internal static void Fail(Exception e)
        {
            Debug.LogError(e);
            Errors.Add(e);
            if (Errors.Count > 100)
                Errors.RemoveAt(0);
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (Component c in Object.live)
                if (c is MonoBehaviour && !c.destroyed)
                    all.Add((MonoBehaviour)c);
            return all;
        }

        static void Starts()
        {
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    b.Send("Start", null);
                }
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && !b.destroyed && b.isActiveAndEnabled)
                    b.Send(message, null);
        }
    }
}
