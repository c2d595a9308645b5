// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour (lifecycle by reflection) and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public override string name
        {
            get => gameObject != null ? gameObject.name : base.name;
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal virtual void OnAttached() { }
        internal virtual void OnDetached() { }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                (this as MonoBehaviour)?.Refresh();
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started, dying; // live = OnEnable called and not yet OnDisable

        internal void Refresh()
        {
            if (destroyed || gameObject == null) return;
            bool active = !dying && !gameObject.isAsset && gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Lifecycle.Call(this, "Awake");
                if (destroyed) return;
                active = !dying && !gameObject.isAsset && gameObject.activeInHierarchy;
            }
            bool on = active && _enabled;
            if (on && !live)
            {
                live = true;
                EngineHost.behaviours.Add(this);
                Lifecycle.Call(this, "OnEnable");
            }
            else if (!on && live)
            {
                live = false;
                EngineHost.behaviours.Remove(this);
                Lifecycle.Call(this, "OnDisable");
            }
            if (!active && awoken) StopAllCoroutines();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!awoken || dying || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineHost.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in EngineHost.coroutines)
                if (co.owner == this) co.done = true;
        }
    }

    public class YieldInstruction { }

    /// <summary>Every yield (the code yields only null) resumes on the next frame.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        int resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Step()
        {
            if (done || EngineHost.frameCount < resumeFrame) return;
            try
            {
                // Whatever the routine yields, including another Coroutine or a wait instruction,
                // it resumes on the next frame, unlike Unity, which waits for such instructions to
                // finish.
                if (routine.MoveNext()) resumeFrame = EngineHost.frameCount + 1;
                else done = true;
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e, owner);
            }
        }
    }

    /// <summary>Magic methods found by name through the type hierarchy (any access); the most-derived one is called.</summary>
    static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
            return cache[(type, name)] = m;
        }

        public static void Call(MonoBehaviour target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            EngineHost.Install();
            try { m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception e) { Debug.LogException(e, target); }
        }
    }
}
