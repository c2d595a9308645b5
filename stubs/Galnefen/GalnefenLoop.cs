// Stand-in for the game maker's framework (Galnefen): the end-of-frame hook its parts share
// (clearing the frame's input, resolving pending focus, frame waits for view transitions).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
    internal static class GalnefenLoop
    {
        private static readonly Action tick = Tick;
        private static readonly List<(int frames, TaskCompletionSource<bool> done)> waits = new();
        private static bool ticking;

        /// <summary>
        /// (Re)registers the ticker. Called whenever a part needs the end of a frame, so the hook
        /// comes back after EngineHost.Reset has cleared the tickers.
        /// </summary>
        public static void Ensure()
        {
            if (ticking) return;
            EngineHost.RemoveTicker(tick);
            EngineHost.AddTicker(tick);
        }

        /// <summary>A task that finishes at the end of the frame <paramref name="frames"/> frames on.</summary>
        public static Task Frames(int frames)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            waits.Add((Math.Max(1, frames), done));
            Ensure();
            return done.Task;
        }

        private static void Tick()
        {
            ticking = true;
            try
            {
                GalnefenInput.I.EndFrame();
                for (int i = waits.Count - 1; i >= 0; i--)
                {
                    var (frames, done) = waits[i];
                    if (frames > 1) { waits[i] = (frames - 1, done); continue; }
                    waits.RemoveAt(i);
                    done.TrySetResult(true);
                }
                try { ToggleButtonGroup.ResolvePending(); }
                catch (Exception e) { Debug.LogError(e.ToString()); }
            }
            finally { ticking = false; }
        }
    }
}
