using BeastBreaker.Beasts;
using BeastBreaker.Shared.StatTracking;

namespace BeastBreaker.Data
{
    /// <summary>
    /// What the tracking region hands to the battle: the beast as tracked, what the party carries,
    /// who started the fight, the tracked stats and the clue found on the way.
    /// </summary>
    public class TrackingData
    {
        public BeastIdentity beastIdentity;
        public BeastStats beastStats;
        public EssenceData essenceData;
        public ConsumableData[] consumables;
        public bool didPlayerStartFight;
        public StatData[] stats;
        public bool didFindClue;
        public QuestData clueQuest;
        public int clueIndex;
    }
}
