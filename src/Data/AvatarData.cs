using System;
using System.Collections.Generic;
using BeastBreaker.Data.Equipment;

namespace BeastBreaker.Data
{
    /// <summary>
    /// The player's profile in the save: unlocks, the expeditions on offer, the companions chosen
    /// and upgraded, the biomes in play and the equipment.
    /// </summary>
    [Serializable]
    public class AvatarData
    {
        public bool unlockedConditions;
        public List<ExpeditionData> availableExpeditions = new List<ExpeditionData>();
        public List<CompanionData> selectedCompanions = new List<CompanionData>();
        public List<CompanionData> upgradedCompanions = new List<CompanionData>();
        public List<BiomeData> currentBiomes = new List<BiomeData>();
        public AvatarEquipment equipment = new AvatarEquipment();
    }
}
