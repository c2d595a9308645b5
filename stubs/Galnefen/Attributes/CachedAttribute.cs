// Stand-in for the game maker's framework (Galnefen.Attributes): [Cached] marks a component field
// the editor fills from the same GameObject or its children. Here the scene setup and the content
// wire these fields explicitly; the attribute only marks them.
using System;

namespace Galnefen.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class CachedAttribute : Attribute
    {
    }
}
