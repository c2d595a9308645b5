// Stand-in for the game maker's framework (Galnefen): small helpers (VoHelp, VoHelp2D, the
// collection/colour extensions) and PlatformState.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
    public static class VoHelp
    {
        /// <summary>Ease-out on 0..1: fast start, gentle stop.</summary>
        public static float SmoothOut(float t) => (float)Math.Sin(Math.Clamp(t, 0f, 1f) * Math.PI / 2);
    }

    public static class VoHelp2D
    {
        /// <summary>A vector of the given length at the angle (degrees, counter-clockwise from +x).</summary>
        public static Vector2 GetVector(float angleDegrees, float length)
        {
            double radians = angleDegrees * Math.PI / 180;
            return new Vector2((float)(Math.Cos(radians) * length), (float)(Math.Sin(radians) * length));
        }
    }

    public static class GalnefenExtensions
    {
        /// <summary>A random element (UnityEngine.Random); default when the list is empty.</summary>
        public static T PickRandom<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0) return default;
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>A random element among those matching; default when none matches.</summary>
        public static T PickRandom<T>(this IList<T> list, Func<T, bool> predicate)
        {
            var matches = new List<T>();
            foreach (var item in list) if (predicate(item)) matches.Add(item);
            return matches.PickRandom();
        }

        public static T PickRandomFromArray<T>(this T[] array) => ((IList<T>)array).PickRandom();

        /// <summary>The same colour with its alpha replaced.</summary>
        public static Color HardAlpha(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);
    }

    public static class PlatformState
    {
        /// <summary>Never raised here: the screen size is fixed (see Screen).</summary>
        public static event Action onChangeScreenSize;
    }
}
