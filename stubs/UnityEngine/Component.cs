// Stand-in for Unity's Component, Behaviour, MonoBehaviour (messages by reflection, coroutines) and Coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, null, options); }

        internal override void Kill()
        {
            dying = true;
            MonoBehaviour b = this as MonoBehaviour;
            if (b != null)
            {
                b.Sync();
                if (b.awoken)
                    b.Send("OnDestroy", null);
            }
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour)
                    ((MonoBehaviour)this).Sync();
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && owner.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // awoken: Awake sent; started: Start sent; enabledSent: OnEnable sent and OnDisable not yet.
        [NonSerialized] internal bool awoken, started, enabledSent;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// The routine starts here even when the object is inactive or being destroyed, where Unity
        /// refuses to start it and logs an error instead.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, frame = EngineLoop.frameCount };
            if (c.Run())
                coroutines.Add(c);
            return c;
        }

        // Brings Awake/OnEnable/OnDisable in line with the object's activation and enabled state.
        internal void Sync()
        {
            bool active = !dying && owner.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Send("Awake", null);
                active = !dying && owner.activeInHierarchy;
            }
            if (!active)
                coroutines.Clear();
            bool on = active && enabled;
            if (on != enabledSent)
            {
                enabledSent = on;
                Send(on ? "OnEnable" : "OnDisable", null);
            }
        }

        // Calls the named method (any access, base classes too) with no argument or with value; false when there is none.
        // Like Unity, an exception thrown there is logged and the caller goes on.
        internal bool Send(string message, object value)
        {
            MethodInfo m = Method(GetType(), message);
            if (m == null)
                return false;
            try
            {
                m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (Exception e)
            {
                EngineLoop.Fail(e is TargetInvocationException ? e.InnerException : e);
            }
            return true;
        }

        static MethodInfo Method(Type type, string name)
        {
            MethodInfo found;
            if (methods.TryGetValue((type, name), out found))
                return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        break;
                    }
            return methods[(type, name)] = found;
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        // The frame it was started in: it goes on from the next one.
        internal int frame;

        // Runs it to its next yield; false when it has ended (or failed).
        internal bool Run()
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                EngineLoop.Fail(e);
                return false;
            }
        }
    }
}
