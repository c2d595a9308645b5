/*
 * Drives one selectable entry in a list of tracking recipes, holding either a consumable or an
 * essence in an untyped data property. It forwards its toggle button's confirm and toggle events
 * as its own events, passing itself so the listener can read data. Subscription happens only while
 * the object is enabled. SetData fills the cost, the item view and the shared material icon, and
 * SetCanCraft greys the icon and blocks the button.
 */
using System;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.Resources;
using UnityAsync;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Galnefen;
using Galnefen.Localization;


namespace BeastBreaker.Expedition
{
    public class TrackingRecipeView : MonoBehaviour
    {
        public event Action<TrackingRecipeView> onConfirm;
        public event Action<TrackingRecipeView> onSelect;

        /// <summary>
        /// Holds whichever ConsumableData or EssenceData was set last; callers must check the type.
        /// </summary>
        public object data { get; private set; }

        [SerializeField] private ToggleButton toggleButton;
        [SerializeField] private Image materialIcon;
        [SerializeField] private ResourceView materialCost;
        [SerializeField] private Material grayscaleMaterial;
        [SerializeField] private TrackingConsumableView consumableView;
        [SerializeField] private TrackingEssenceView essenceView;
        [SerializeField] private GameObject[] contents;

        private void OnEnable()
        {
            toggleButton.onConfirm += OnConfirm;
            toggleButton.onToggle += OnToggle;
        }

        private void OnDisable()
        {
            toggleButton.onConfirm -= OnConfirm;
            toggleButton.onToggle -= OnToggle;
        }

        public void SetData(ConsumableData consumableData, bool isFree)
        {
            data = consumableData;
            LoadMaterialIcon();
            SetContentsVisible(true);
            // A free recipe shows a cost of 0 instead of its craftCost.
            materialCost.SetResource(new Resource(isFree ? 0 : consumableData.craftCost));
            consumableView.SetConsumable(consumableData);
        }

        public void SetData(EssenceData essenceData, bool isFree)
        {
            data = essenceData;
            LoadMaterialIcon();
            SetContentsVisible(true);
            materialCost.SetResource(new Resource(isFree ? 0 : essenceData.craftCost));
            essenceView.SetEssence(essenceData);
        }

        private void LoadMaterialIcon()
        {
            // The sprite is loaded only while none is set, so later SetData calls reuse it; it is
            // assigned in the load callback.
            if (materialIcon.sprite == null)
            {
                AssetManager.I.Load<Sprite>(RegionViewController.I.expeditionData.biome.trackingData.materialsIcon,
                                            asset => { materialIcon.sprite = asset; }, AssetGroup.DynamicContent,
                                            RegionViewController.I.expeditionData.biome.name + " material icon for tracking recipe"
                );   
            }
        }

        public void SetCanCraft(bool canCraft)
        {
            // A null material makes the Image fall back to its default material, undoing the
            // grayscale.
            materialIcon.material = canCraft ? null : grayscaleMaterial;
            toggleButton.isUsable = canCraft;
        }

        public void SetContentsVisible(bool visible)
        {
            foreach (GameObject go in contents)
            {
                go.SetActive(visible);
            }
        }
        
        private void OnConfirm()
        {
            onConfirm?.Invoke(this);
        }

        private void OnToggle(bool isOn)
        {
            // Turning the toggle off raises no event, so listeners only hear about selection.
            if (isOn)
            {
                onSelect?.Invoke(this);   
            }
        }
    }
}
