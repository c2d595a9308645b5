/*
 * Shows the current region's materials, essence and consumables, and offers buttons that open the
 * local recipes view and the equipment menu. SetRegion binds to a region's stats and refreshes the
 * item views whenever those stats raise onUpdateItems. The button group's navigate-right and
 * lose-focus events are forwarded as onNavigateAway, except while a menu opened from here is
 * running, when a flag holds them back.
 */
using System;
using System.Linq;
using BeastBreaker.AssetManagement;
using BeastBreaker.Expedition.Companions;
using BeastBreaker.Resources;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Galnefen;

namespace BeastBreaker.Expedition
{
    public class RegionStatsView : MonoBehaviour
    {
        public Action onNavigateAway;

        public Image materialIcon;
        public ResourceView materialView;
        public TrackingEssenceView essenceView;
        public TrackingConsumableView[] consumableViews;
        public ToggleButton localRecipesButton;
        public ToggleButton equipmentButton;
        public ToggleButtonGroup buttonGroup;
        public TrackingEquipmentMenuController equipmentMenu;

        private Region region;
        /// <summary>
        /// Set while a menu opened from this view is running; OnNavigateAway ignores events during
        /// that time.
        /// </summary>
        private bool suppressNavigateEvent;
        
        private void OnEnable()
        {
            buttonGroup.onNavigateAwayRight += OnNavigateAway;
            buttonGroup.onLoseFocus += OnNavigateAway;
        }
        
        private void OnDisable()
        {
            buttonGroup.onNavigateAwayRight -= OnNavigateAway;
            buttonGroup.onLoseFocus -= OnNavigateAway;
        }

        public void SetRegion(Region region)
        {
            // Unhooks the previous region's stats event and the button handlers, so after a rebind
            // no updates keep coming from the old region.
            if (this.region != null)
            {
                this.region.stats.onUpdateItems -= UpdateItems;
                localRecipesButton.onConfirm -= OnOpenLocalRecipes;
                equipmentButton.onConfirm -= OnOpenEquipment;
            }

            this.region = region;

            region.stats.onUpdateItems += UpdateItems;
            materialView.SetResource(region.stats.materials);
            // The icon comes from the current expedition's biome, and the sprite is set only
            // inside the load callback.
            AssetManager.I.Load<Sprite>(RegionViewController.I.expeditionData.biome.trackingData.materialsIcon,
                asset =>
                {
                    materialIcon.sprite = asset;
                }, AssetGroup.Climate, $"{RegionViewController.I.expeditionData.biome.name} biome material icon for region stats");
            
            // Removed above when a region was set before, so each press opens its menu once.
            localRecipesButton.onConfirm += OnOpenLocalRecipes;
            equipmentButton.onConfirm += OnOpenEquipment;
            UpdateItems();
        }

        private async void UpdateItems()
        {
            essenceView.SetEssence(region.stats.essence);
            for (var i = 0; i < consumableViews.Length; i++)
            {
                // Assumes region.stats.consumables has at least as many entries as there are
                // consumable views, because both are indexed by i.
                consumableViews[i].SetConsumable(region.stats.consumables[i]);

                if (i == consumableViews.Length - 1)
                {
                    // The last consumable view is shown only when a chosen companion is a Mallow.
                    // With four views, for example, view 3 is hidden otherwise.
                    var enableLastCons = RegionViewController.I.chosenCompanions.Any(x => x is Mallow);
                    consumableViews[i].gameObject.SetActive(enableLastCons);
                }
            }
        }

        private async void OnOpenLocalRecipes()
        {
            // Raised before LoseFocus so that the group's lose-focus event does not send
            // onNavigateAway while the recipes view is open.
            suppressNavigateEvent = true;
            bool wasFocused = buttonGroup.isFocused;
            if (wasFocused)
            {
                buttonGroup.LoseFocus(true);
            }
            
            await RegionViewController.I.recipesViewController.Show(RegionViewController.I.isOnSettlement, false);
            // After Show, this waits until isReady turns false before restoring focus to the
            // recipes button, and it restores focus only if the group had focus before.
            await UnityAsync.Await.Until(() => !RegionViewController.I.recipesViewController.isReady);
            
            if (wasFocused)
            {
                buttonGroup.Focus(localRecipesButton);
            }
            suppressNavigateEvent = false;
        }

        private async void OnOpenEquipment()
        {
            suppressNavigateEvent = true;
            bool wasFocused = buttonGroup.isFocused;
            if (wasFocused)
            {
                buttonGroup.LoseFocus(true);
            }

            // Follows the same pattern as the recipes button, but waits on the equipment menu's
            // Resolve instead.
            await equipmentMenu.Resolve();

            if (wasFocused)
            {
                buttonGroup.Focus(equipmentButton);
            }
            suppressNavigateEvent = false;
        }
        
        private void OnNavigateAway()
        {
            if (suppressNavigateEvent) return;
            onNavigateAway?.Invoke();
        }
    }
}
