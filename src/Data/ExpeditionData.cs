using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Data
{
    /// <summary>
    /// One expedition: the biome and location (its name seeds the map), the beast, an optional
    /// quest, and the progress on the quest's clues, which are found in clueBiome.
    /// </summary>
    [Serializable]
    public class ExpeditionData
    {
        public BiomeData biome;
        public string locationName;
        public BeastData beast;
        public QuestData quest;

        public BiomeData clueBiome;
        public int cluesFound;

        public bool hasQuest => quest != null;

        public bool UsesClues() => quest != null && quest.clues != null && quest.clues.count > 0;

        public bool HasFoundEnoughClues() => !UsesClues() || cluesFound >= quest.clues.count;

        /// <summary>
        /// The icon of the clue to find next (the last one once all are found).
        /// </summary>
        public AssetReferenceSprite nextClueIcon =>
            UsesClues() ? quest.clues.icons[Mathf.Min(cluesFound, quest.clues.count - 1)] : null;
    }
}
