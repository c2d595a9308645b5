/*
 * Fills a details panel for a single tracking recipe, which is either an essence or a consumable.
 * Each SetData overload passes null to the item view it does not use, so only one of the two item
 * views shows data at a time. Clear empties every text, clears both views and hides the icon
 * background.
 */
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.Shared;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Galnefen.Localization;


namespace BeastBreaker.Expedition
{
    public class TrackingRecipeDetailsView : MonoBehaviour
    {
        [SerializeField] private TextView nameText;
        [SerializeField] private TextView descriptionText;
        [SerializeField] private TextView flavorText;
        [SerializeField] private GameObject essenceSubtitle;
        [SerializeField] private TrackingConsumableView consumableView;
        [SerializeField] private TrackingEssenceView essenceView;
        [SerializeField] private Image iconBg;
        
        public void SetData(EssenceData essenceData)
        {
            consumableView.SetConsumable(null);
            essenceView.SetEssence(essenceData);

            nameText.SetString(essenceData.displayName);
            descriptionText.SetString(essenceData.description);
            flavorText.SetString(essenceData.flavorText);
            // The essence subtitle is turned on only by the essence overload; the consumable
            // overload and Clear both hide it.
            essenceSubtitle.SetActive(true);
            iconBg.enabled = true;
        }
        
        public void SetData(ConsumableData consumableData)
        {
            essenceView.SetEssence(null);
            consumableView.SetConsumable(consumableData);

            nameText.SetString(consumableData.displayName);
            // Unlike the essence's plain description, the consumable text is built by the tooltip
            // helper from the consumable and its effect description.
            descriptionText.SetString(AbilityTextUtil.BuildTooltipString(
                consumableData, consumableData.effectDescription));
            flavorText.SetString(consumableData.flavorText);
            essenceSubtitle.SetActive(false);
            iconBg.enabled = true;
        }

        public void Clear()
        {
            essenceView.SetEssence(null);
            consumableView.SetConsumable(null);

            nameText.SetString("");
            descriptionText.SetString("");
            flavorText.SetString("");
            essenceSubtitle.SetActive(false);
            iconBg.enabled = false;
        }
    }
}
