/*
 * An empty subclass of RegionObject, adding no members.
 */
namespace BeastBreaker.RegionObjects
{
    public class Tracks : Expedition.RegionObject
    {
        
    }
}
