using System;
using BeastBreaker.Data;

namespace BeastBreaker
{
    /// <summary>
    /// The game's audio front over FMOD events. Nothing is heard here: each play, stop and
    /// parameter change is printed as "[sound] ...". Only ambience is checked against the known
    /// events (a non-empty path starting with "event:/").
    /// </summary>
    public class SoundController : VoSingleton<SoundController>
    {
        private string currentMusic;
        private string currentAmbience;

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
            if (string.IsNullOrEmpty(path) || !path.StartsWith("event:/"))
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
            Record($"ambience {track} {parameter} = {value}");
        }

        private void Record(string entry)
        {
            Console.WriteLine("[sound] " + entry);
        }
    }
}
