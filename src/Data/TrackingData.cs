using System.Linq;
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

        public override string ToString()
        {
            string items = consumables == null ? "" : string.Join(", ", consumables.Select(x => x != null ? x.name : "-"));
            string clue = didFindClue ? $"clue {clueIndex + 1} of \"{clueQuest?.name}\"" : "no clue";
            string statText = stats == null ? "" : string.Join(", ", stats.Select(x => $"{x.id} {x.value}"));
            return $"TrackingData(beast {beastIdentity?.displayName} {beastStats}, essence {(essenceData != null ? essenceData.name : "-")}, " +
                   $"consumables [{items}], {(didPlayerStartFight ? "player" : "beast")} started the fight, {clue}, stats [{statText}])";
        }
    }
}
