using System;
using BeastBreaker.AssetManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Data
{
    /// <summary>
    /// A quest: where it leads, what it needs, and what its tracking region holds (a tutorial, a
    /// character to rescue, forced companions, the clues to find before it opens).
    /// </summary>
    public class QuestData : ScriptableObject
    {
        public string address;
        public int renownRequired;

        [Header("Tracking")]
        public AssetReferenceGameObject trackingTutorial;
        public bool unlockConditions;
        public CompanionData rescueCharacter;
        public AssetReferenceDialogueData rescueDialogue;
        public CompanionData[] forceCompanions = new CompanionData[0];
        public bool forceOnlyUpgradedCompanions;

        [Header("Clues")]
        public QuestClue clues;
    }

    /// <summary>
    /// The clues that lead to a quest: their name and text, and one icon per clue to find, in the
    /// order they are found.
    /// </summary>
    [Serializable]
    public class QuestClue
    {
        public string name;
        [TextArea] public string description;
        public AssetReferenceSprite[] icons = new AssetReferenceSprite[0];

        public int count => icons?.Length ?? 0;
    }
}
