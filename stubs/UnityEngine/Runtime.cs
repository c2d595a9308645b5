// Stand-in for the Unity engine: Debug (console), Application, Random, Time, Screen and immediate-mode GUI.Button.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("log", message);
        public static void LogWarning(object message) => Write("warning", message);
        public static void LogError(object message) => Write("error", message);
        public static void LogError(object message, Object context) => Write("error", message);
        public static void LogException(Exception exception) => Write("error", exception);
        public static void LogException(Exception exception, Object context) => Write("error", exception);

        static void Write(string kind, object message) => Console.Out.WriteLine($"[{kind}] {message}");
    }

    public static class Application
    {
        /// <summary>Where saves go: a folder under the system temp folder (hosts may point it elsewhere).</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "BeastBreaker");
    }

    /// <summary>One deterministic generator: InitState(seed) gives the same sequence every run.</summary>
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);
        /// <summary>0..1, both inclusive.</summary>
        public static float value => (float)(rng.Next() / (double)(int.MaxValue - 1));
        /// <summary>max exclusive (min when max &lt;= min).</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        /// <summary>max inclusive.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1;
        public static float deltaTime => EngineHost.frameTime * timeScale;

        internal static void Reset() => timeScale = 1;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class GUI
    {
        static readonly HashSet<string> pending = new HashSet<string>(), current = new HashSet<string>();

        /// <summary>True once, during the frame after the host called Click(text).</summary>
        public static bool Button(Rect position, string text) => current.Remove(text);

        /// <summary>Host: clicks the GUI button with this label on the next frame.</summary>
        public static void Click(string label) => pending.Add(label);

        internal static void BeginFrame()
        {
            current.UnionWith(pending);
            pending.Clear();
        }

        internal static void EndFrame(bool all = false)
        {
            current.Clear();
            if (all) pending.Clear();
        }
    }
}
