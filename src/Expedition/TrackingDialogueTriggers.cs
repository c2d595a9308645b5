/*
 * Connects region play events to the dialogue system. Once the region view controller reports a
 * start, companion use, material gain and beast reveal are each subscribed, and each of them, like
 * failure, fires a dialogue trigger on the global dialogue manager. The manager answers through
 * OnScriptsTriggered: plain dialogue scripts are played through a freshly loaded overlay, and
 * companion-trigger scripts are handed to the matching companion. isPlayingDialogue is raised for
 * the span of each overlay playback. OnDestroy removes the same handlers, guarding those whose
 * sources may be gone.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using BeastBreaker.Dialogue;
using BeastBreaker.Resources;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Galnefen;

namespace BeastBreaker.Expedition
{
    public class TrackingDialogueTriggers : MonoBehaviour
    {
        [SerializeField] private RegionViewController controller;
        [SerializeField] private AssetReferenceGameObject dialogueOverlay;
        
        /// <summary>
        /// Set and cleared only inside PlayDialogue(bool, ...), around the load, play and destroy
        /// of one overlay.
        /// </summary>
        public bool isPlayingDialogue { get; private set; }

        private void Start()
        {
            // Only start and failure are hooked here; the companion, material and beast handlers
            // are attached in OnStarted instead.
            controller.onStarted += OnStarted;
            controller.onFailed += OnFailed;
        }

        private void OnDestroy()
        {
            controller.onStarted -= OnStarted;
            controller.onFailed -= OnFailed;

            // Companion handlers are removed only while the controller and its GameObject still
            // exist.
            if (controller != null && controller.gameObject != null)
            {
                foreach (var companion in controller.chosenCompanions)
                {
                    companion.onUsed -= OnCompanionUsed;
                }
            }
            controller.stats.materials.onGain -= OnGainMaterials;
            // The beast may be absent at teardown, so its reveal handler is removed only when one
            // exists.
            if (controller.beast != null)
            {
                controller.beast.onBecameVisible -= OnBeastRevealed;
            }

            // The global dialogue manager may already be gone; the handler added in OnStarted is
            // removed only while it is still valid.
            if (GlobalGameData.isValid && GlobalGameData.I.dialogueManager != null)
            {
                GlobalGameData.I.dialogueManager.onScriptEventsTriggered -= OnScriptsTriggered;
            }
        }

        private void OnStarted()
        {
            // The script handler is attached before Trigger(RegionStart) below, so scripts raised
            // by that trigger reach OnScriptsTriggered.
            GlobalGameData.I.dialogueManager.onScriptEventsTriggered += OnScriptsTriggered;
            // Every access point is switched off, then re-enabled only for the ids in the current
            // region's companion list.
            GlobalGameData.I.dialogueManager.DisableAllAccessPoints();
            foreach (var companion in RegionViewController.I.companions.companions)
            {
                GlobalGameData.I.dialogueManager.EnableAccessPoint(companion.id);
            }
            // The returned task is not awaited, so the companion, material and beast subscriptions
            // below do not wait for the region-start dialogue.
            GlobalGameData.I.dialogueManager.Trigger(DialogueScriptTrigger.RegionStart);
            
            foreach (var companion in controller.chosenCompanions)
            {
                companion.onUsed += OnCompanionUsed;
            }
            
            controller.stats.materials.onGain += OnGainMaterials;

            controller.beast.onBecameVisible += OnBeastRevealed;
        }

        /// <summary>
        /// Splits one batch. Dialogue scripts are collected in array order and played as a single
        /// overlay session. CompanionDialogueTrigger scripts go to the companion whose id equals
        /// script.character. Any other type is ignored.
        /// </summary>
        private async Task OnScriptsTriggered(DialogueScriptMetadata[] scripts)
        {
            var dialoguesToPlay = new System.Collections.Generic.List<DialogueScriptMetadata>();
            
            foreach (var script in scripts)
            {
                if (script.type == DialogueScriptType.Dialogue)
                {
                    dialoguesToPlay.Add(script);
                }
                else if (script.type == DialogueScriptType.CompanionDialogueTrigger)
                {
                    var companion = controller.companions.companions.FirstOrDefault(x => x.id == script.character);
                    // A companion that already holds a script keeps it. For example, two trigger
                    // scripts for the same companion in one batch leave only the first attached. A
                    // script whose character has no companion is dropped.
                    if (companion != null && companion.dialogueScript == null)
                    {
                        companion.SetDialogueScript(script);
                    }
                }
            }
            
            // An empty dialogue list skips loading the overlay.
            if (dialoguesToPlay.Count > 0)
            {
                await PlayDialogue(dialoguesToPlay.ToArray());
            }
        }

        /// <summary>
        /// Each script's event is marked complete on the manager only after every conversation in
        /// the batch has finished.
        /// </summary>
        public async Task PlayDialogue(params DialogueScriptMetadata[] scripts)
        {
            await PlayDialogue(scripts.Select(script => script.dialogueData).ToArray());
            foreach (var script in scripts)
            {
                GlobalGameData.I.dialogueManager.CompleteEvent(script.id);
            }
        }
        
        public async Task PlayDialogue(params AssetReferenceDialogueData[] dialogues)
        {
            await PlayDialogue(false, dialogues);
        }

        /// <summary>
        /// Loads and instantiates the overlay prefab, plays each conversation in sequence, then
        /// destroys the instance and unloads the DialogueOverlay asset group. The background
        /// defaults to Space. With withBiomeBackground set, the biome's name is parsed as a
        /// DialogueBackground member; a name matching no member keeps Space.
        /// </summary>
        public async Task PlayDialogue(bool withBiomeBackground, params AssetReferenceDialogueData[] dialogues)
        {
            RegionViewController.I.HideTileHighlight();
            isPlayingDialogue = true;
            var assetGroup = AssetGroup.DialogueOverlay;
            var overlay = UnityEngine.Object.Instantiate(await AssetManager.I.Load<GameObject>(dialogueOverlay, assetGroup, "dialogue overlay")).GetComponent<DialogueOverlayController>();
            var useBackground = DialogueBackground.Space;
            if (withBiomeBackground && Enum.TryParse(controller.expeditionData.biome.name, out DialogueBackground biomeBackground))
            {
                useBackground = biomeBackground;
            }
            foreach (var dialogue in dialogues)
            {
                await overlay.PlayConversation(dialogue, useBackground, false);
            }
            // The instance is destroyed before its asset group is unloaded, and the flag drops
            // only after both.
            UnityEngine.Object.Destroy(overlay.gameObject);
            AssetManager.I.Unload(assetGroup);
            isPlayingDialogue = false;
        }

        private async Task OnBeastRevealed()
        {
            await GlobalGameData.I.dialogueManager.Trigger(DialogueScriptTrigger.BeastRevealed);
        }

        private async Task OnGainMaterials(ResourceChangeRecord record)
        {
            await GlobalGameData.I.dialogueManager.Trigger(DialogueScriptTrigger.MaterialGain);
        }
        
        private async Task OnCompanionUsed()
        {
            await GlobalGameData.I.dialogueManager.Trigger(DialogueScriptTrigger.CompanionUsed);
        }
        
        /// <summary>
        /// Region failure fires the RegionComplete trigger.
        /// </summary>
        private async Task OnFailed()
        {
            await GlobalGameData.I.dialogueManager.Trigger(DialogueScriptTrigger.RegionComplete);
        }
    }
}
