/*
 * Scripts the second tracking tutorial in two phases once the region view starts. Phase1 blocks
 * stepping from the settlement to its neighbours, plays conversations when the beast is first
 * seen, and advances when a beast buff activates; Phase2 removes the fight override installed by
 * the controller. Until then, trying to fight the beast hides the cells around the avatar, plays a
 * conversation and sends the avatar to the settlement nearest the origin.
 */
using System;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using UnityEngine;
using Galnefen;

namespace BeastBreaker.Expedition.Tutorials {
  public class TrackingTutorial2Controller : Shared.Tutorial.TutorialController {
    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private AssetReferenceDialogueData tryFightBeastConvo;
    [SerializeField]
    private Tutorial2Phase1 phase1;
    [SerializeField]
    private Tutorial2Phase2 phase2;

    public override bool shouldShowScoringScreen => true;

    protected override void Init() {
      SetupPhases(phase1, phase2);
      canvas.worldCamera = Camera.main;
      RegionViewController.I.onStarted += OnStarted;
    }

    private void OnDestroy() {
      if (RegionViewController.I == null) return;
      RegionViewController.I.onStarted -= OnStarted;
    }

    private void OnStarted() {
      RegionViewController.I.beast.fightBeastOverride = OnFightBeastOverride;
      NextPhase();
    }

    private async Task OnFightBeastOverride() {
      var region = RegionViewController.I.region;
      var settlement = region.GetClosestObject(Vector3Int.zero, RegionObjectType.Settlement);
      var leavingObj = region.GetCell(RegionViewController.I.avatarCoords).regionObject;
      // Hides the avatar's cell and those within one step, awaiting each in turn before the
      // leaving hook runs.
      const int extraHideRange = 1;
      var extraHideCells = region.GetCellsInRange(RegionViewController.I.avatarCoords, extraHideRange);
      foreach (var cell in extraHideCells) {
        await cell.SetVisible(false);
      }
      if (leavingObj != null) await leavingObj.OnAvatarExit(region);
      // The conversation plays before the move, so the avatar stays put until it ends.
      await ShowConvo(tryFightBeastConvo);
      RegionViewController.I.GotoCoords(settlement.coords);
    }

    public override Task ShowConvo(AssetReferenceDialogueData dialogueData) {
      return RegionViewController.I.dialogueController.PlayDialogue(dialogueData);
    }
  }

  [Serializable]
  class Tutorial2Phase1 : Shared.Tutorial.TutorialPhase {
    public AssetReferenceDialogueData introConvo;
    public AssetReferenceDialogueData goFurtherConvo;
    public AssetReferenceDialogueData discoverBeastConvo;

    public override void OnBegin() {
      RegionViewController.I.companions.gameObject.SetActive(false);
      RegionViewController.I.beast.onBecameVisible += OnRevealBeast;
      RegionViewController.I.preMoveValidation += PreMoveValidation;
      RegionViewController.I.stats.onUpdateBuff += OnUpdateBuff;
      ShowConvo(introConvo); // don't wait
    }

    public override void OnEnd() {
      RegionViewController.I.beast.onBecameVisible -= OnRevealBeast;
      RegionViewController.I.preMoveValidation -= PreMoveValidation;
      RegionViewController.I.stats.onUpdateBuff -= OnUpdateBuff;
    }

    private void OnUpdateBuff(RegionStats.BeastBuff buff) {
      // Only an activated buff ends the phase; updates with wasActivated false are ignored.
      if (buff.wasActivated) {
        RegionViewController.I.stats.onUpdateBuff -= OnUpdateBuff;
        NextPhase();
      }
    }

    /// <summary>
    /// Rejects a move made from the settlement to any cell at most one step from it, the settlement
    /// included, and plays goFurtherConvo; every other move passes.
    /// </summary>
    private bool PreMoveValidation(Region region, Vector3Int coords) {
      var settlement = region.GetClosestObject(Vector3Int.zero, RegionObjectType.Settlement);
      if (RegionViewController.I.avatarCoords == settlement.coords && region.GetDistance(coords, settlement.coords) <= 1) {
        ShowConvo(goFurtherConvo); // don't wait
        return false;
      }
      return true;
    }

    private void OnRevealBeast() {
      // One-shot, so the beast becoming visible again does not replay the conversation.
      RegionViewController.I.beast.onBecameVisible -= OnRevealBeast;
      ShowConvo(discoverBeastConvo); // don't wait
    }
  }

  [Serializable]
  class Tutorial2Phase2 : Shared.Tutorial.TutorialPhase {
    public AssetReferenceDialogueData introConvo;

    public override async void OnBegin() {
      // As in Tutorial1Phase4, the fight override is removed before the phase's conversation.
      RegionViewController.I.beast.fightBeastOverride = null;
      await ShowConvo(introConvo);
    }

    public override void OnEnd() {
    }
  }
}
