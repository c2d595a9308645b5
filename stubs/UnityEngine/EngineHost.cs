// Stand-in for the Unity engine: the player loop, driven by the host (example, tests) one frame at a time.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Time.deltaTime per frame before Time.timeScale.</summary>
        public static float frameTime = 1f / 30f;
        public static int frameCount { get; private set; }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<Action> tickers = new List<Action>();
        static readonly FrameContext context = new FrameContext();

        static EngineHost() => Install();

        /// <summary>Makes the frame loop's single-threaded SynchronizationContext current on this thread.</summary>
        internal static void Install()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Each frame: Start (pending) → Update → coroutines → OnGUI → tickers → posted continuations.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Install();
                frameCount++;
                GUI.BeginFrame();
                var snapshot = behaviours.ToArray();
                foreach (var b in snapshot)
                    if (b.live && !b.started)
                    {
                        b.started = true;
                        Lifecycle.Call(b, "Start");
                    }
                foreach (var b in snapshot)
                    if (b.live && b.started) Lifecycle.Call(b, "Update");
                foreach (var co in coroutines.ToArray()) co.Step();
                coroutines.RemoveAll(co => co.done);
                foreach (var b in behaviours.ToArray())
                    if (b.live && b.started) Lifecycle.Call(b, "OnGUI");
                GUI.EndFrame();
                foreach (var tick in tickers.ToArray())
                {
                    if (!tickers.Contains(tick)) continue;
                    try { tick(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                context.Drain();
            }
        }

        /// <summary>Steps until done() or maxFrames; returns done().</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames && !done(); i++) Step();
            return done();
        }

        public static void AddTicker(Action tick) => tickers.Add(tick);
        public static void RemoveTicker(Action tick) => tickers.Remove(tick);

        /// <summary>An asset object: neither it nor components added to it get lifecycle calls; its instances do.</summary>
        public static GameObject CreatePrefabObject(string name) => new GameObject(name, true, false);

        /// <summary>Destroys all scene objects; clears tickers, coroutines and pending posts; time back to zero.</summary>
        public static void Reset()
        {
            Install();
            foreach (var go in sceneObjects.ToArray())
                if (go && go.transform.parent == null) Object.Destroy(go);
            sceneObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            tickers.Clear();
            context.Clear();
            GUI.EndFrame(true);
            Time.Reset();
            frameCount = 0;
        }

        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue) queue.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was posted before this drain; later posts wait for the next frame (as in Unity).</summary>
            internal void Drain()
            {
                (SendOrPostCallback, object)[] items;
                lock (queue)
                {
                    items = queue.ToArray();
                    queue.Clear();
                }
                foreach (var (d, state) in items)
                {
                    try { d(state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            internal void Clear()
            {
                lock (queue) queue.Clear();
            }
        }
    }
}
