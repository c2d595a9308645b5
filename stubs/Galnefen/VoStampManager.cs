// Stand-in for the game maker's framework (Galnefen): VoStampManager, floating text stamps over the
// world. Nothing is drawn: a stamp is printed as "[stamp] text" and kept in history.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galnefen
{
    /// <summary>Style of a stamp (serialized on the view that asks for stamps).</summary>
    [Serializable]
    public class StampInfo
    {
    }

    public class VoStampManager
    {
        private static VoStampManager instance;
        public static VoStampManager I => instance ??= new VoStampManager();

        /// <summary>Every stamp's text, oldest first.</summary>
        public readonly List<string> history = new();

        public void Stamp(string text, Color color, Vector3 worldPos, StampInfo info)
        {
            Console.WriteLine($"[stamp] {text}");
            history.Add(text);
        }
    }
}
