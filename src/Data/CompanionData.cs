using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Data
{
    public enum CompanionId
    {
        None,
        Granny,
        Alchemilla,
        Cinnabar,
        Dandy,
        Echo,
        Jonquil,
        Mallow,
        Poppy,
        Tempest,
        Umbra,
    }

    /// <summary>
    /// A companion: names and tracking ability texts, icon, and the prefabs of its tracking
    /// ability (a Companion) and of its chibi in the party (a TrackingCharacter).
    /// </summary>
    public class CompanionData : ScriptableObject
    {
        public CompanionId id;
        public string displayName;
        public AssetReferenceSprite icon;

        [Header("Tracking")]
        public string trackingAbilityName;
        [TextArea] public string trackingAbilityDescription;
        public AssetReferenceGameObject trackingPrefab;
        public AssetReferenceGameObject trackingChibiPrefab;
    }
}
