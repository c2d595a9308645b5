/*
 * Runs a crafting screen that lists the essence and consumable recipes from the selected
 * expedition biome's tracking data and turns materials into items in the region stats. Show builds
 * the recipe views from pools the first time it runs and reuses them on later openings. It then
 * subscribes the buttons and waits for assets and two frames while input is blocked, before fading
 * in and setting isReady. Hide removes those subscriptions and makes the disabled canvas groups
 * interactable again. Selection, crafting and the per-view craftability refresh all read materials
 * and the two consumable slots from RegionViewController.I.stats. UpdatePrompt then shows at most
 * one warning or the craft prompt based on the shared flags.
 */
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityAsync;
using UnityEngine;
using UnityEngine.UI;
using Galnefen;

namespace BeastBreaker.Expedition
{
    public class TrackingRecipesViewController : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;

        /// <summary>
        /// Fixed number of essence slots spawned; slots past the recipe count are still spawned but
        /// hidden, so the grid keeps this size.
        /// </summary>
        [SerializeField] private int essenceViewMax = 6;
        [SerializeField] private PrefabPool essenceViewPool;
        /// <summary>
        /// Fixed number of consumable slots, padded with hidden views the same way as the essence
        /// slots.
        /// </summary>
        [SerializeField] private int consumableViewMax = 10;
        [SerializeField] private PrefabPool consumableViewPool;
        [SerializeField] private TrackingRecipeView diviningRodView;
        [SerializeField] private GameObject costWarning;
        [SerializeField] private GameObject settlementWarning;
        [SerializeField] private GameObject inventoryFullWarning;
        [SerializeField] private GameObject craftPrompt;

        [SerializeField] private ToggleButton craftButton;
        [SerializeField] private ToggleButton backButton;
        [SerializeField] private Button backgroundButton;
        [SerializeField] private TrackingRecipeDetailsView detailsView;

        [SerializeField] private ToggleButtonGroup toggleButtonGroup;

        [SerializeField] private CanvasGroup[] disableGroups;

        private List<TrackingRecipeView> essenceViews;
        private List<TrackingRecipeView> consumableViews;
        /// <summary>
        /// Holds the data of the last selected view: a ConsumableData, an EssenceData, or whatever
        /// a hidden slot carries. Each Show resets it to null.
        /// </summary>
        private object selectedItem;

        /// <summary>
        /// Set by RefreshItems when both consumable slots are occupied; it blocks consumable crafts
        /// only.
        /// </summary>
        private bool isInventoryFull;
        /// <summary>
        /// Taken from Show's canCraft argument; when false every craft is refused and the
        /// settlement warning wins over the cost warning.
        /// </summary>
        private bool isAtSettlement;
        private bool isFree;

        /// <summary>
        /// True when crafting is free. Otherwise the selected item's craftCost is compared with
        /// current materials, e.g. cost 3 with 2 materials gives false. A null or unrecognised
        /// selection has no cost and also gives false.
        /// </summary>
        private bool canAffordSelectedItem
        {
            get
            {
                int? cost = null;
                if (selectedItem is ConsumableData consumableData)
                {
                    cost = consumableData.craftCost;
                }
                else if (selectedItem is EssenceData essenceData)
                {
                    cost = essenceData.craftCost;
                }
                return isFree || (cost != null && cost <= RegionViewController.I.stats.materials);
            }
        }

        /// <summary>
        /// Gates keyboard input in Update; false from the start of Show until it finishes, and
        /// again from Hide.
        /// </summary>
        public bool isReady { get; private set; }

        public event Action onOpened;
        public event Action onClosed;

        private void Awake()
        {
            // Starts transparent and inactive so the first Show fades in from zero.
            canvasGroup.alpha = 0;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            if (!isReady) return;
            // Confirm and cancel are ignored while dialogue is playing, so one press doesn't both
            // advance the dialogue and craft.
            if (RegionViewController.I.dialogueController.isPlayingDialogue) return;

            if (GalnefenInput.I.IsConfirmButtonDown()) OnCraft();
            if (GalnefenInput.I.IsCancelButtonDown()) OnBack();
        }

        public async Task Show(bool canCraft, bool everythingIsFree)
        {
            // Cleared first so Update ignores presses during the awaits below.
            isReady = false;
            isAtSettlement = canCraft;
            isFree = everythingIsFree;
            gameObject.SetActive(true);
            // Handlers are added on every Show and removed in Hide, so each Show must be paired
            // with one Hide or the handlers stack.
            backgroundButton.onClick.AddListener(OnBack);
            backButton.onConfirm += OnBack;
            craftButton.onConfirm += OnCraft;

            selectedItem = null;

            var trackingData = GlobalGameData.I.selectedExpedition.biome.trackingData;

            // Essence

            if (essenceViews == null || essenceViews.Count == 0)
            {
                // Views are created only when the list is empty; later openings keep the views and
                // the recipe data bound here.
                essenceViews = new List<TrackingRecipeView>();
                for (var i = 0; i < essenceViewMax; i++)
                {
                    var view = essenceViewPool.Spawn<TrackingRecipeView>();
                    if (i < trackingData.craftableEssences.Length)
                    {
                        // Slot i shows recipe i; e.g. 4 essences with essenceViewMax 6 gives 4
                        // filled and 2 hidden views.
                        view.SetData(trackingData.craftableEssences[i], isFree);
                    }
                    else
                    {
                        view.SetContentsVisible(false);
                    }
                    view.onSelect += OnViewSelect;
                    // Moving each spawned view to the end keeps the on-screen order equal to the
                    // recipe index, whatever position the pool gave it.
                    view.transform.SetAsLastSibling();
                    essenceViews.Add(view);
                }
            }

            // Consumables

            if (consumableViews == null || consumableViews.Count == 0)
            {
                // Read once here, so unlocking conditions later doesn't reveal the hidden recipes
                // in views already built.
                var hasUnlockConditions = GlobalGameData.I.avatarData.unlockedConditions;
                consumableViews = new List<TrackingRecipeView>();
                for (var i = 0; i < consumableViewMax; i++)
                {
                    var view = consumableViewPool.Spawn<TrackingRecipeView>();
                    if (i < trackingData.craftableConsumables.Length)
                    {
                        var data = trackingData.craftableConsumables[i];
                        // Recipes flagged hideUntilUnlockConditions get a hidden slot until the
                        // avatar has unlocked conditions; other recipes always show.
                        if (!data.hideUntilUnlockConditions || hasUnlockConditions)
                        {
                            view.SetData(data, isFree);
                        }
                        else
                        {
                            view.SetContentsVisible(false);
                        }
                    }
                    else
                    {
                        view.SetContentsVisible(false);
                    }
                    view.onSelect += OnViewSelect;
                    view.transform.SetAsLastSibling();
                    consumableViews.Add(view);
                }
            }

            diviningRodView.SetContentsVisible(false);

            detailsView.Clear();

            // Craftability is set before the screen becomes visible or accepts input.
            RefreshItems();

            // Blocks input for the loading wait; it is paired with RemoveDisableRequest below.
            GalnefenInput.I.AddDisableRequest();

            await AssetManager.I.WaitUntilAllLoaded();

            await Await.NextUpdate();
            await Await.NextUpdate();

            GalnefenInput.I.RemoveDisableRequest();

            canvasGroup.DOFade(1, 0.1f);

            ToggleButtonGroup.LoseFocusAll();
            // Focus moves to this screen's toggle group. Its default is the first essence view,
            // which requires essenceViewMax of at least 1.
            ToggleButtonGroup.RegisterPendingFocus(toggleButtonGroup);
            toggleButtonGroup.BuildSortedToggleList(null);
            toggleButtonGroup.defaultSelection = essenceViews[0].GetComponent<ToggleButton>();

            foreach (var group in disableGroups)
            {
                // Other UI is made non-interactive while this screen is open; Hide sets these back
                // to true.
                group.interactable = false;
            }

            // Fires before isReady is set, while input is still ignored; the crafting tutorial
            // phase listens to it.
            onOpened?.Invoke();

            isReady = true;
        }

        public void Hide()
        {
            isReady = false;
            // isReady drops at once, but the object stays active until the 0.1 s fade-out
            // completes.
            canvasGroup.DOFade(0, 0.1f).onComplete = () => gameObject.SetActive(false);
            backgroundButton.onClick.RemoveListener(OnBack);
            backButton.onConfirm -= OnBack;
            craftButton.onConfirm -= OnCraft;
            toggleButtonGroup.LoseFocus();
            ToggleButtonGroup.UnregisterPendingFocus(toggleButtonGroup);

            foreach (var group in disableGroups)
            {
                group.interactable = true;
            }

            onClosed?.Invoke();
        }

        private void RefreshItems()
        {
            // Only slots 0 and 1 count, the same two that GetNextItemSlot searches.
            isInventoryFull = RegionViewController.I.stats.consumables[0] != null
                && RegionViewController.I.stats.consumables[1] != null;
            var materials = RegionViewController.I.stats.materials;

            foreach (var view in essenceViews)
            {
                // Views without data, such as hidden padding slots, are skipped. The casts rely on
                // each list only holding its own recipe type.
                if (view.data != null)
                {
                    var essenceData = (EssenceData)view.data;
                    // With 5 materials an essence costing 7 is marked uncraftable unless crafting
                    // is free.
                    var canCraft = isFree || materials >= essenceData.craftCost;
                    view.SetCanCraft(canCraft);
                }
            }

            foreach (var view in consumableViews)
            {
                if (view.data != null)
                {
                    var consumableData = (ConsumableData)view.data;
                    var canCraft = isFree || materials >= consumableData.craftCost;
                    // Consumables are also shown as uncraftable when both slots are full, even if
                    // affordable.
                    view.SetCanCraft(canCraft && !isInventoryFull);
                }
            }

            UpdatePrompt();
        }

        private void UpdatePrompt()
        {
            // All four indicators are cleared and at most one is re-shown, by priority: full
            // inventory (consumables only), not at settlement, can't afford, then the craft
            // prompt. With no selection none is shown.
            costWarning.SetActive(false);
            inventoryFullWarning.SetActive(false);
            settlementWarning.SetActive(false);
            craftPrompt.SetActive(false);

            if (selectedItem != null)
            {
                if (isInventoryFull && selectedItem is ConsumableData)
                {
                    inventoryFullWarning.SetActive(true);
                }
                else if (!isAtSettlement)
                {
                    settlementWarning.SetActive(true);
                }
                else if (!canAffordSelectedItem)
                {
                    costWarning.SetActive(true);
                }
                else if (selectedItem != null)
                {
                    craftPrompt.SetActive(true);
                }
            }
        }

        private int GetNextItemSlot()
        {
            // Returns the first empty consumable slot, or -1 when both are filled. OnCraft reaches
            // it only after the isInventoryFull check.
            for (int i = 0; i < 2; i++)
            {
                if (RegionViewController.I.stats.consumables[i] == null)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Loads the details panel for the selected recipe, or clears it for a view without recipe
        /// data, then stores the selection. The craft button's interactable state uses the same
        /// affordability rule as canAffordSelectedItem.
        /// </summary>
        private void OnViewSelect(TrackingRecipeView view)
        {
            int? cost = null;
            if (view.data is ConsumableData consumableData)
            {
                detailsView.SetData(consumableData);
                cost = consumableData.craftCost;
            }
            else if (view.data is EssenceData essenceData)
            {
                detailsView.SetData(essenceData);
                cost = essenceData.craftCost;
            }
            else
            {
                detailsView.Clear();
            }

            selectedItem = view.data;
            craftButton.interactable = isFree || (cost != null && cost <= RegionViewController.I.stats.materials);

            UpdatePrompt();
        }

        private void OnCraft()
        {
            // The guards follow the same order as the warnings in UpdatePrompt, so a refused craft
            // matches the message on screen.
            if (selectedItem == null) return;
            if (isInventoryFull && selectedItem is ConsumableData) return;
            if (!isAtSettlement) return;
            if (!canAffordSelectedItem) return;

            if (selectedItem is ConsumableData consumableData)
            {
                SoundController.I.PlayOneShot(consumableData.craftSound);
                // Materials are only deducted when crafting isn't free.
                if (!isFree) RegionViewController.I.stats.materials.Lose(consumableData.craftCost);
                var nextSlot = GetNextItemSlot();
                // The consumable goes into the first empty slot.
                RegionViewController.I.stats.consumables[nextSlot] = consumableData;
                // Raised so listeners such as the tutorial phase see the new item.
                RegionViewController.I.stats.onUpdateItems?.Invoke();
                GlobalGameData.I.dialogueManager.Trigger(Dialogue.DialogueScriptTrigger.Crafted);
            }
            else if (selectedItem is EssenceData essenceData)
            {
                SoundController.I.PlayOneShot(essenceData.craftSound);
                if (!isFree) RegionViewController.I.stats.materials.Lose(essenceData.craftCost);
                // Essence has a single slot, so crafting one replaces the current essence.
                RegionViewController.I.stats.essence = essenceData;
                RegionViewController.I.stats.onUpdateItems?.Invoke();
                GlobalGameData.I.dialogueManager.Trigger(Dialogue.DialogueScriptTrigger.Crafted);
            }

            // Free crafting closes the screen after one item; otherwise the views and warnings are
            // refreshed for the new materials and inventory.
            if (isFree)
            {
                Hide();
            }
            else
            {
                RefreshItems();
            }
        }

        private void OnBack()
        {
            Hide();
        }
    }
}
