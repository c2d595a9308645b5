using System;
using System.Collections.Generic;
using UnityEngine;

namespace BeastBreaker.Dialogue
{
    /// <summary>
    /// A conversation: its lines in order, each with its speaker.
    /// </summary>
    public class DialogueData : ScriptableObject
    {
        [Serializable]
        public class Line
        {
            public string speaker;
            [TextArea] public string text;
        }

        public List<Line> lines = new List<Line>();
    }
}
