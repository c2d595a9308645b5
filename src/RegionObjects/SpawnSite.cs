/*
 * A region object type with no members of its own.
 */
using BeastBreaker.Expedition;

namespace BeastBreaker.RegionObjects
{
    public class SpawnSite : RegionObject
    {
        
    }
}
