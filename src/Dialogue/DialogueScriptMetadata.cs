using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using UnityEngine;

namespace BeastBreaker.Dialogue
{
    /// <summary>
    /// A dialogue script asset (label "DialogueScript"): which trigger starts it, for which
    /// character (CompanionId.None: needs no access point) and the conversation it plays.
    /// </summary>
    public class DialogueScriptMetadata : ScriptableObject
    {
        public string id;
        public DialogueScriptTrigger trigger;
        public DialogueScriptType type;
        public CompanionId character;
        public AssetReferenceDialogueData dialogueData;
    }
}
