/*
 * Scripts the first tracking tutorial as four phases driven by region-view events. Init registers
 * the phases and waits for RegionViewController's onStarted, which installs a scripted beast route
 * and a fight override before starting the sequence. Each phase subscribes to events in OnBegin,
 * drops them in OnEnd and calls NextPhase when its goal is met: gather materials, reveal a beast
 * trait, craft essence, then clear the fight override. All shared state is reached through the
 * RegionViewController.I singleton.
 */
using System;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using BeastBreaker.Resources;
using DG.Tweening;
using UnityAsync;
using UnityEngine;
using Galnefen;

namespace BeastBreaker.Expedition.Tutorials {
  public class TrackingTutorial1Controller : Shared.Tutorial.TutorialController {
    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private AssetReferenceDialogueData tryFightBeastConvo;
    [SerializeField]
    private Tutorial1Phase1 phase1;
    [SerializeField]
    private Tutorial1Phase2 phase2;
    [SerializeField]
    private Tutorial1Phase3 phase3;
    [SerializeField]
    private Tutorial1Phase4 phase4;

    /// <summary>
    /// Index of the last path entry returned; it starts at 0, so the first move gives the second
    /// entry.
    /// </summary>
    private int beastPathIndex;
    /// <summary>
    /// Looped route the beast walks while moveOverride is set; each triple sums to zero, and the
    /// first entry matches the beast's spawn cell in Tutorial1Generator.
    /// </summary>
    private Vector3Int[] beastPath = new[] {
      new Vector3Int(-2, 1, 1),
      new Vector3Int(-2, 2, 0),
      new Vector3Int(-1, 2, -1),
      new Vector3Int(0, 1, -1),
      new Vector3Int(0, 0, 0),
      new Vector3Int(0, -1, 1),
      new Vector3Int(-1, -1, 2),
      new Vector3Int(-2, 0, 2)
    };

    public override bool shouldShowScoringScreen => true;

    protected override void Init() {
      SetupPhases(phase1, phase2, phase3, phase4);
      canvas.worldCamera = Camera.main;
      // Phases start only after the region view reports it has started, since the handlers read
      // its beast and region.
      RegionViewController.I.onStarted += OnStarted;
    }

    private void OnDestroy() {
      // With no singleton left there is nothing to unsubscribe from.
      if (RegionViewController.I == null) return;
      RegionViewController.I.onStarted -= OnStarted;
    }

    private void OnStarted() {
      // The beast walks beastPath, and any attempt to fight it runs the scripted retreat below
      // until Tutorial1Phase4 clears that override.
      RegionViewController.I.beast.moveOverride = OnMoveOverride;
      RegionViewController.I.beast.fightBeastOverride = OnFightBeastOverride;
      NextPhase();
    }

    private Vector3Int? OnMoveOverride() {
      // Wraps round: after index 7 the next call gives (7 + 1) % 8 = 0, closing the loop.
      beastPathIndex = (beastPathIndex + 1) % beastPath.Length;
      return beastPath[beastPathIndex];
    }

    private async Task OnFightBeastOverride() {
      var region = RegionViewController.I.region;
      // Lets the object under the avatar react to being left, moves the avatar to the settlement
      // nearest the origin, then plays the conversation.
      var settlement = region.GetClosestObject(Vector3Int.zero, RegionObjectType.Settlement);
      var leavingObj = region.GetCell(RegionViewController.I.avatarCoords).regionObject;
      if (leavingObj != null) leavingObj.OnAvatarExit(region);
      RegionViewController.I.GotoCoords(settlement.coords);
      await ShowConvo(tryFightBeastConvo);
    }

    public override Task ShowConvo(AssetReferenceDialogueData dialogueData) {
      return RegionViewController.I.dialogueController.PlayDialogue(dialogueData);
    }
  }

  [Serializable]
  class Tutorial1Phase1 : Shared.Tutorial.TutorialPhase {
    public AssetReferenceDialogueData introConvo;
    public AssetReferenceDialogueData firstBerryConvo;
    public AssetReferenceDialogueData craftingConvo;
    public AssetReferenceDialogueData beastAppearConvo;

    public Shared.Tutorial.TutorialPrompt berryPrompt;

    private int collectedBerries;

    public override async void OnBegin() {
      // Hides the beast, its stats, the corruption pools and the companions, and clears the beast
      // from its cell so only materials remain; the berry prompt appears after the intro ends.
      RegionViewController.I.beastStatsView.GetComponent<CanvasGroup>().alpha = 0;
      RegionViewController.I.trackingCorruptionPoolsViewController.GetComponent<CanvasGroup>().alpha = 0;
      RegionViewController.I.companions.gameObject.SetActive(false);
      RegionViewController.I.beast.gameObject.SetActive(false);
      RegionViewController.I.beast.isFrozen = true;
      RegionViewController.I.region.GetCell(RegionViewController.I.beast.coords).SetObject(null);
      RegionViewController.I.stats.materials.onGain += OnGainMaterials;
      RegionViewController.I.recipesViewController.onOpened += OnOpenCraftingScreen;
      await ShowConvo(introConvo);
      berryPrompt.Show();
    }

    public override void OnEnd() {
      RegionViewController.I.stats.materials.onGain -= OnGainMaterials;
      RegionViewController.I.recipesViewController.onOpened -= OnOpenCraftingScreen;
    }

    private void OnOpenCraftingScreen() {
      // Unsubscribing here makes the conversation play only on the first opening; the removal in
      // OnEnd is then a no-op.
      RegionViewController.I.recipesViewController.onOpened -= OnOpenCraftingScreen;
      ShowConvo(craftingConvo); // don't wait, doesn't matter so much when it comes up
    }

    /// <summary>
    /// Counts every material gain, not just berries: the first hides the prompt and plays its
    /// conversation, the second brings the beast back, later gains do nothing.
    /// </summary>
    private async Task OnGainMaterials(ResourceChangeRecord record) {
      collectedBerries++;
      if (collectedBerries == 1) {
        berryPrompt.Hide();
        await ShowConvo(firstBerryConvo);
      } else if (collectedBerries == 2) {
        RegionViewController.I.beast.gameObject.SetActive(true);
        // Puts the beast back on the cell it was cleared from in OnBegin, then fades its stats in
        // over one second between half-second pauses.
        RegionViewController.I.region.GetCell(RegionViewController.I.beast.coords).SetObject(RegionViewController.I.beast);
        RegionViewController.I.region.GetCell(RegionViewController.I.beast.coords).regionObject.FaceLeft();
        await Await.Seconds(.5f);
        await new WaitForTween(RegionViewController.I.beastStatsView.GetComponent<CanvasGroup>().DOFade(1, 1));
        await Await.Seconds(.5f);
        await ShowConvo(beastAppearConvo);
        NextPhase();
      }
    }
  }

  [Serializable]
  class Tutorial1Phase2 : Shared.Tutorial.TutorialPhase {
    public AssetReferenceDialogueData traitRevealedConvo;

    public Shared.Tutorial.TutorialPrompt reconPrompt;

    public override async void OnBegin() {
      // Recon is limited to adjacent cells, and the beast is unfrozen so it starts walking
      // beastPath.
      RegionViewController.I.onlyAllowAdjacentRecon = true;
      RegionViewController.I.onBeastTraitRevealed += OnTraitRevealed;
      RegionViewController.I.beast.isFrozen = false;
      reconPrompt.Show();
    }

    public override void OnEnd() {
      RegionViewController.I.onBeastTraitRevealed -= OnTraitRevealed;
    }

    private async Task OnTraitRevealed(RegionViewController.RevealDetail revealDetail) {
      reconPrompt.Hide();
      await ShowConvo(traitRevealedConvo);
      NextPhase();
    }
  }

  [Serializable]
  class Tutorial1Phase3 : Shared.Tutorial.TutorialPhase {
    public AssetReferenceDialogueData craftingConvo;

    public Shared.Tutorial.TutorialPrompt craftEssencePrompt;

    public override async void OnBegin() {
      RegionViewController.I.recipesViewController.onOpened += OnOpenCraftingScreen;
      RegionViewController.I.stats.onUpdateItems += OnUpdateItems;
      
      // They may have crafted while this was async loading, so check
      if (RegionViewController.I.stats.essence != null) {
        NextPhase();
      }
    }

    public override void OnEnd() {
      RegionViewController.I.recipesViewController.onOpened -= OnOpenCraftingScreen;
      RegionViewController.I.stats.onUpdateItems -= OnUpdateItems;
    }

    private void OnUpdateItems() {
      if (RegionViewController.I.stats.essence != null) {
        // Unsubscribing before NextPhase stops a later item update from advancing the tutorial
        // again.
        RegionViewController.I.stats.onUpdateItems -= OnUpdateItems;
        craftEssencePrompt.Hide();
        NextPhase();
      }
    }

    private async void OnOpenCraftingScreen() {
      // One-shot: the conversation plays the first time crafting opens, and the prompt appears
      // only after it ends.
      RegionViewController.I.recipesViewController.onOpened -= OnOpenCraftingScreen;
      await ShowConvo(craftingConvo);
      craftEssencePrompt.Show();
    }
  }

  [Serializable]
  class Tutorial1Phase4 : Shared.Tutorial.TutorialPhase {
    public AssetReferenceDialogueData convo;

    public override void OnBegin() {
      // Clearing the override lets the next fight attempt skip the scripted retreat.
      RegionViewController.I.beast.fightBeastOverride = null;
      ShowConvo(convo);
    }

    public override void OnEnd() {
    }
  }
}
