using System;
using System.Collections.Generic;
using BeastBreaker.Data;

namespace BeastBreaker
{
    /// <summary>
    /// The game's audio front over FMOD events. Nothing is heard here: each play, stop and
    /// parameter change is recorded in history and printed as "[sound] ...". Only ambience is
    /// checked against the known events (a non-empty path starting with "event:/").
    /// </summary>
    public class SoundController : VoSingleton<SoundController>
    {
        public bool printPlays = true;

        public readonly List<string> history = new List<string>();
        public string currentMusic { get; private set; }
        public string currentAmbience { get; private set; }

        private readonly Dictionary<(string, AmbienceParameter), float> ambienceParameters = new Dictionary<(string, AmbienceParameter), float>();

        public static bool IsKnownEvent(string path) => !string.IsNullOrEmpty(path) && path.StartsWith("event:/");

        public void PlayOneShot(string path)
        {
            // Unset sound fields are left empty in the data; they play nothing.
            if (string.IsNullOrEmpty(path)) return;
            Record($"one-shot {path}");
        }

        public void PlayMusic(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            currentMusic = path;
            Record($"music {path}");
        }

        public void StopMusic(string path)
        {
            if (currentMusic != path) return;
            currentMusic = null;
            Record($"stop music {path}");
        }

        public void PlayAmbience(string path)
        {
            if (!IsKnownEvent(path))
            {
                throw new FMODUnity.EventNotFoundException(path ?? "");
            }
            currentAmbience = path;
            Record($"ambience {path}");
        }

        public void StopAmbience(string path)
        {
            if (currentAmbience != path) return;
            currentAmbience = null;
            Record($"stop ambience {path}");
        }

        public void SetAmbienceParameter(string track, AmbienceParameter parameter, float value)
        {
            ambienceParameters[(track, parameter)] = value;
            Record($"ambience {track} {parameter} = {value}");
        }

        public float GetAmbienceParameter(string track, AmbienceParameter parameter)
        {
            return ambienceParameters.TryGetValue((track, parameter), out float value) ? value : 0f;
        }

        private void Record(string entry)
        {
            history.Add(entry);
            if (printPlays) Console.WriteLine("[sound] " + entry);
        }
    }
}
