using BeastBreaker.Dialogue;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.AssetManagement
{
    /// <summary>
    /// Typed reference to a DialogueData asset.
    /// </summary>
    [System.Serializable]
    public class AssetReferenceDialogueData : AssetReferenceT<DialogueData>
    {
        public AssetReferenceDialogueData(string key) : base(key) { }
    }
}
