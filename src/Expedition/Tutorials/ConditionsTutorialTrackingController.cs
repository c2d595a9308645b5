/*
 * Runs a two-phase tutorial on a tracking expedition. When the region starts, the controller
 * replaces fighting the beast with a return to the settlement and trims the reveal deck. Phase 1
 * hides the companions, shows an intro, and on the first trait reveal adds Element back to the
 * deck, plays a recon dialogue and advances. Phase 2 waits for the crafting screen to open, plays
 * a crafting conversation and shows a prompt. Once a consumable fills slot 0, it removes the fight
 * override and plays the go-fight dialogue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using BeastBreaker.AssetManagement;
using BeastBreaker.Shared.Tutorial;

namespace BeastBreaker.Expedition.Tutorials
{
    public class ConditionsTutorialTrackingController : TutorialController
    {
        [SerializeField] private Canvas canvas;

        [SerializeField] private AssetReferenceDialogueData tryFightBeastConvo1;
        [SerializeField] private AssetReferenceDialogueData tryFightBeastConvo2;
        [SerializeField] private ConditionsTutorialTrackingPhase1 phase1;
        [SerializeField] private ConditionsTutorialTrackingPhase2 phase2;

        public override bool shouldShowScoringScreen => true;

        protected override void Init()
        {
            SetupPhases(phase1, phase2);

            canvas.worldCamera = Camera.main;
            // Setup that touches the beast and reveal deck waits for onStarted; OnDestroy removes
            // the handler if the region controller still exists.
            RegionViewController.I.onStarted += OnStarted;
        }

        private void OnDestroy()
        {
            if (RegionViewController.I == null) return;
            RegionViewController.I.onStarted -= OnStarted;
        }

        private void OnStarted()
        {
            // Until phase 2 clears this, trying to fight the beast runs OnFightBeastOverride
            // instead.
            RegionViewController.I.beast.fightBeastOverride = OnFightBeastOverride;

            // Strength, Weakness and Element are removed, then only Weakness is added back with
            // argument 1; phase 1 adds Element later, and Strength isn't re-added here.
            RegionViewController.I.revealDeck.Remove(RegionViewController.RevealDetail.Strength);
            RegionViewController.I.revealDeck.Remove(RegionViewController.RevealDetail.Weakness);
            RegionViewController.I.revealDeck.Remove(RegionViewController.RevealDetail.Element);
            RegionViewController.I.revealDeck.Add(RegionViewController.RevealDetail.Weakness, 1);

            NextPhase();
        }

        public override Task ShowConvo(AssetReferenceDialogueData dialogueData)
        {
            return RegionViewController.I.dialogueController.PlayDialogue(dialogueData);
        }

        private async Task OnFightBeastOverride()
        {
            var region = RegionViewController.I.region;
            // The target is the settlement closest to the origin cell.
            var settlement = region.GetClosestObject(Vector3Int.zero, RegionObjectType.Settlement);
            var leavingObj = region.GetCell(RegionViewController.I.avatarCoords).regionObject;
            // Every cell within range 1 of the avatar is hidden one at a time, each awaited before
            // the next.
            var cells = region.GetCellsInRange(RegionViewController.I.avatarCoords, 1);
            foreach (var cell in cells)
            {
                await cell.SetVisible(false);
            }

            if (leavingObj != null)
            {
                // The exit handler of the current cell's object runs before the avatar moves.
                await leavingObj.OnAvatarExit(region);
            }
            RegionViewController.I.GotoCoords(settlement.coords);

            // The phase picks the conversation, index 0 giving the first and any other the second.
            // It isn't awaited, and it is skipped if dialogue is already playing.
            if (!RegionViewController.I.dialogueController.isPlayingDialogue)
            {
                ShowConvo(currentPhaseIndex == 0 ? tryFightBeastConvo1 : tryFightBeastConvo2);
            }
        }
    }

    [Serializable]
    internal class ConditionsTutorialTrackingPhase1 : TutorialPhase
    {
        public AssetReferenceDialogueData introDialogue;
        public AssetReferenceDialogueData reconDialogue;

        /// <summary>
        /// The reveal handler is subscribed before awaiting the intro, so a reveal during the intro
        /// is still caught.
        /// </summary>
        public override async void OnBegin()
        {
            RegionViewController.I.onBeastTraitRevealed += OnTraitRevealed;
            // Companions are hidden for the whole tutorial; no code here shows them again.
            RegionViewController.I.companions.gameObject.SetActive(false);
            await ShowConvo(introDialogue);
        }

        public override void OnEnd()
        {
            RegionViewController.I.onBeastTraitRevealed -= OnTraitRevealed;
        }

        /// <summary>
        /// Fires on the first reveal; goes to phase 2 after the recon dialogue ends. It unsubscribes
        /// first, so reveals during the dialogue don't advance again.
        /// </summary>
        private async void OnTraitRevealed(RegionViewController.RevealDetail revealDetail)
        {
            RegionViewController.I.onBeastTraitRevealed -= OnTraitRevealed;
            RegionViewController.I.revealDeck.Add(RegionViewController.RevealDetail.Element, 1);
            await ShowConvo(reconDialogue);
            NextPhase();
        }
    }

    [Serializable]
    internal class ConditionsTutorialTrackingPhase2 : TutorialPhase
    {
        public AssetReferenceDialogueData craftingConvo;
        public TutorialPrompt craftPrompt;
        public AssetReferenceDialogueData goFightDialogue;

        public override void OnBegin()
        {
            RegionViewController.I.recipesViewController.onOpened += OnOpenCraftingScreen;
            RegionViewController.I.stats.onUpdateItems += OnUpdateItems;
        }

        public override void OnEnd()
        {
            RegionViewController.I.recipesViewController.onOpened -= OnOpenCraftingScreen;
            RegionViewController.I.stats.onUpdateItems -= OnUpdateItems;
        }

        private async void OnUpdateItems()
        {
            // Only slot 0 is checked; crafting fills the first empty slot, so slot 0 fills first
            // when both start empty.
            if (RegionViewController.I.stats.consumables[0] != null)
            {
                RegionViewController.I.stats.onUpdateItems -= OnUpdateItems;
                // Clearing the override lets the next fight attempt proceed normally.
                RegionViewController.I.beast.fightBeastOverride = null;
                craftPrompt.Hide();
                await ShowConvo(goFightDialogue);
            }
        }

        private async void OnOpenCraftingScreen()
        {
            // Unsubscribes first so the conversation and prompt happen only on the first opening.
            RegionViewController.I.recipesViewController.onOpened -= OnOpenCraftingScreen;
            await ShowConvo(craftingConvo);
            craftPrompt.Show();
        }
    }
}
