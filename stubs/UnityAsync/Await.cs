// Stand-in for the UnityAsync library (namespace UnityAsync): awaitable frame waits (next update, seconds,
// until a condition) and custom await instructions, completed on later frames by an EngineHost ticker.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityAsync
{
    /// <summary>Waits that finish on later frames; awaiting code continues on the frame loop.</summary>
    public static class Await
    {
        /// <summary>Completes on the next frame.</summary>
        public static Task NextUpdate() => FrameLoop.Wait(() => true);

        /// <summary>Completes once this much scaled time (Time.deltaTime) has passed on later frames.</summary>
        public static Task Seconds(float duration)
        {
            if (duration <= 0) return Task.CompletedTask;
            float elapsed = 0;
            return FrameLoop.Wait(() => (elapsed += Time.deltaTime) >= duration - 1e-5f);
        }

        /// <summary>Completes at once if the condition already holds, else on the first later frame where it does.</summary>
        public static Task Until(Func<bool> condition) => condition() ? Task.CompletedTask : FrameLoop.Wait(condition);

        public static Task Until<TState>(TState state, Func<TState, bool> condition) => Until(() => condition(state));
    }

    /// <summary>A custom wait: awaiting it continues once IsCompleted() returns true (checked every frame).</summary>
    public interface IAwaitInstruction
    {
        bool IsCompleted();
    }

    public static class AwaitInstructionExtensions
    {
        public static TaskAwaiter GetAwaiter<T>(this T instruction) where T : struct, IAwaitInstruction
            => Await.Until(instruction, i => i.IsCompleted()).GetAwaiter();
    }

    /// <summary>
    /// Runs per-frame steps for the waits, tweens and asset loads of the stand-ins. Each step gets its own
    /// EngineHost ticker, skips the frame it was registered in, runs once per later frame until it returns
    /// true, and is dropped with the other tickers by EngineHost.Reset. An exception ends the step and is logged.
    /// </summary>
    internal static class FrameLoop
    {
        public static void Run(Func<bool> step)
        {
            int frame = EngineHost.frameCount;
            Action tick = null;
            tick = () => {
                if (EngineHost.frameCount == frame) return;
                bool done = true;
                try { done = step(); }
                catch (Exception e) { Debug.LogError(e.ToString()); }
                if (done) EngineHost.RemoveTicker(tick);
            };
            EngineHost.AddTicker(tick);
        }

        /// <summary>A task completed on the first later frame where the condition holds (faulted if it throws).</summary>
        public static Task Wait(Func<bool> condition)
        {
            var source = new TaskCompletionSource();
            Run(() => {
                try { if (!condition()) return false; }
                catch (Exception e) { source.SetException(e); return true; }
                source.SetResult();
                return true;
            });
            return source.Task;
        }
    }
}
