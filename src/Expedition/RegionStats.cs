using System;
using BeastBreaker.Data;
using BeastBreaker.Resources;

namespace BeastBreaker.Expedition
{
    /// <summary>
    /// The state of one region shared by its objects and views: materials, turns, crystals and
    /// recon, the held essence and consumables, the pools' beast buffs and how the fight began.
    /// Whoever changes the items raises onUpdateItems; whoever changes a buff raises onUpdateBuff.
    /// </summary>
    public class RegionStats
    {
        /// <summary>
        /// The two names of each buff are one value: the deck and icons use the short names, the
        /// beast applies the long ones.
        /// </summary>
        public enum BeastBuffType
        {
            Strength,
            Defense,
            Level,
            Speed,
            Aggro,
            IncreaseStrength = Strength,
            IncreaseDefense  = Defense,
            IncreaseLevel    = Level,
            IncreaseSpeed    = Speed,
            DecreaseRampage  = Aggro,
        }

        public enum AttackType
        {
            AttackBeast,
            AttackRough,
            AmbushedByBeast,
        }

        /// <summary>
        /// The buff a corruption pool gives the beast that eats it.
        /// </summary>
        public class BeastBuff
        {
            public BeastBuffType type;
            public bool wasDiscovered;
            public bool wasActivated;
            public bool wasDestroyed;

            public bool isUnknown => !wasDiscovered;
        }

        public Resource materials = new Resource(0);
        public Resource turns     = new Resource(0);
        // Replaced with their real maximums once the region is generated.
        public Resource crystals  = new Resource(0, 0, false);
        public Resource recon     = new Resource(0, 0, false);

        public EssenceData essence;
        // Slots 0 and 1 are crafted; slot 2 is Mallow's.
        public ConsumableData[] consumables = new ConsumableData[3];

        public BeastBuff[] beastBuffs = new BeastBuff[0];
        public AttackType attackType;

        public Action<BeastBuff> onUpdateBuff;
        public Action onUpdateItems;
    }
}
