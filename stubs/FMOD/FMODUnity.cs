// Stand-in for FMOD for Unity (namespace FMODUnity): the [EventRef] attribute on sound-path fields and the
// exception thrown for an unknown event path. There is no audio here.
using System;

namespace FMODUnity
{
    /// <summary>Marks a string field as an FMOD event path (an inspector hint only).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    /// <summary>Thrown when an event path is not found in the loaded banks.</summary>
    public class EventNotFoundException : Exception
    {
        public readonly string Path;

        public EventNotFoundException(string path) : base("[FMOD] Event not found '" + path + "'") { Path = path; }
    }
}
