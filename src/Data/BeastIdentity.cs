using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Data
{
    /// <summary>
    /// A kind of beast: its look, name, element and stats (base values at level 1 plus a gain per
    /// level above 1).
    /// </summary>
    public class BeastIdentity : ScriptableObject
    {
        public string displayName;
        public AssetReferenceSprite trackingSprite;
        public BeastElement element;

        [Header("Stats")]
        public int baseStrength = 4;
        public int strengthPerLevel = 1;
        public int baseDefense = 4;
        public int defensePerLevel = 1;
        public int aggro = 3;
    }

    /// <summary>
    /// A beast element (also the "unknown" element shown before recon).
    /// </summary>
    public class BeastElement : ScriptableObject
    {
        public string displayName;
        public Sprite icon;
    }

    /// <summary>
    /// The beast of one expedition: which kind and at what level.
    /// </summary>
    public class BeastData
    {
        public BeastIdentity identity;
        public int level;

        public BeastData(BeastIdentity identity, int level)
        {
            this.identity = identity;
            this.level = level;
        }

        public override string ToString() => $"{identity?.displayName} (level {level})";
    }
}
