// Stand-in for the game maker's framework (Galnefen.Localization): TextView, a localized label.
// There is no string table: the key is the text, formatted with the arguments when there are any.
using System;
using UnityEngine;

namespace Galnefen.Localization
{
    public class TextView : MonoBehaviour
    {
        /// <summary>The string (key) shown; may contain {0}-style placeholders for the arguments.</summary>
        public string localizedString;

        private object[] arguments;

        /// <summary>The text as shown; empty when there is no string.</summary>
        public string text
        {
            get
            {
                if (string.IsNullOrEmpty(localizedString)) return "";
                if (arguments == null || arguments.Length == 0) return localizedString;
                try { return string.Format(localizedString, arguments); }
                catch (FormatException) { return localizedString; }
            }
        }

        /// <summary>Shows key formatted with args; null clears the label.</summary>
        public void SetString(string key, params object[] args)
        {
            localizedString = key;
            arguments = args;
        }

        /// <summary>Keeps the string and replaces its arguments.</summary>
        public void SetArguments(params object[] args) => arguments = args;
    }
}
