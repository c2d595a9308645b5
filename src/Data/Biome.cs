namespace BeastBreaker.Data
{
    public enum Biome
    {
        Divinia,
        Forest,
        Desert,
        Tundra,
        Swamp,
    }

    /// <summary>
    /// The ambience event's parameters, set to 1 or 0 while the party stands on such a tile.
    /// </summary>
    public enum AmbienceParameter
    {
        IsShop,
        IsTower,
    }
}
