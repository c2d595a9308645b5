/*
 * A region object type that adds no members to its RegionObject base.
 */
namespace BeastBreaker.RegionObjects
{
    public class Pit : Expedition.RegionObject
    {
        
    }
}
