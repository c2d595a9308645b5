using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Data
{
    /// <summary>
    /// A biome: its tracking setup, audio tracks, beast level cap and the names of its locations
    /// (a location name seeds its map).
    /// </summary>
    public class BiomeData : ScriptableObject
    {
        public Biome biome;
        public BiomeTrackingData trackingData = new BiomeTrackingData();

        [Header("Audio")]
        [FMODUnity.EventRef] public string trackingMoveSound;
        [FMODUnity.EventRef] public string ambienceTrack;
        [FMODUnity.EventRef] public string musicTrack;
        [FMODUnity.EventRef] public string loseTrack;

        public int maxBeastLevel = 1;
        public string[] locationNames = new string[0];
    }

    /// <summary>
    /// What a tracking region of the biome is made of: the object prefabs and the generator
    /// prefab, the look, the beast buff rules and the recipes of its crafting menu.
    /// </summary>
    [Serializable]
    public class BiomeTrackingData
    {
        public AssetReferenceGameObject[] objects = new AssetReferenceGameObject[0];
        public AssetReferenceGameObject generator;
        public Color backgroundColor = Color.white;
        public bool hasSpeedBuff;
        public bool guaranteedSpeedBuff;
        public AssetReferenceSprite materialsIcon;
        public EssenceData[] craftableEssences = new EssenceData[0];
        public ConsumableData[] craftableConsumables = new ConsumableData[0];
    }
}
