namespace BeastBreaker.Dialogue
{
    /// <summary>
    /// Game events that can start dialogue scripts.
    /// </summary>
    public enum DialogueScriptTrigger
    {
        RegionStart,
        BeastRevealed,
        MaterialGain,
        CompanionUsed,
        RegionComplete,
        Crafted,
        AfterClueFound,
        BeastSightedLoss
    }

    /// <summary>
    /// Dialogue plays at once through the overlay; CompanionDialogueTrigger gives the character a
    /// speech bubble that plays it when clicked.
    /// </summary>
    public enum DialogueScriptType
    {
        Dialogue,
        CompanionDialogueTrigger
    }

    /// <summary>
    /// Background behind a conversation: Space, or one per biome, named as the biome asset.
    /// </summary>
    public enum DialogueBackground
    {
        Space,
        Divinia,
        Forest,
        Desert,
        Tundra,
        Swamp
    }
}
