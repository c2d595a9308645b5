using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Data
{
    /// <summary>
    /// An item crafted during tracking and carried into the fight.
    /// </summary>
    public class ConsumableData : ScriptableObject
    {
        public string displayName;
        public AssetReferenceSprite icon;
        public int uses = 1;
        [TextArea] public string effectDescription;
        [TextArea] public string flavorText;

        [Header("Crafting")]
        public int craftCost;
        public bool hideUntilUnlockConditions;
        [FMODUnity.EventRef] public string craftSound;
    }

    /// <summary>
    /// An essence crafted during tracking; the party holds one at a time.
    /// </summary>
    public class EssenceData : ScriptableObject
    {
        public string displayName;
        public AssetReferenceSprite icon;
        [TextArea] public string description;
        [TextArea] public string flavorText;

        [Header("Crafting")]
        public int craftCost;
        [FMODUnity.EventRef] public string craftSound;
    }
}
