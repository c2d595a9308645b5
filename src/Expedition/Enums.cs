/*
 * Declares the enums for region choices, end conditions and object types used across the
 * expedition code.
 */
using Expedition;

namespace BeastBreaker.Expedition
{
    public enum RegionChoice
    {
        None,
        Avoid,
        SneakAttack,
        Ambush
    }

    public enum RegionEndCondition
    {
        None,
        Quit,
        SettlementDestroyed,
        FightInitiatedByPlayer,
        FightInitiatedByBeast
    }

    /// <summary>
    /// Values are explicit and don't follow declaration order; for example, Material1 is 4 though
    /// it is listed after Obstacle at 6.
    /// </summary>
    public enum RegionObjectType
    {
        None = 0,
        Beast = 1,
        CorruptionPool = 2,
        Settlement = 3,
        Tower = 5,
        Obstacle = 6,
        Material1 = 4,
        Material2 = 7,
        Material3 = 8,
        Lure = 9,
        Tracks = 10,
        Clue = 11,
        Character = 12,
        Obstacle2 = 13,
        Pit = 14,
        SpawnSite = 15
    }
}
