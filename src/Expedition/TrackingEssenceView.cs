/*
 * Shows one essence's icon and supplies its display name and description as tooltip text. Passing
 * null hides both images and makes the tooltip detail null.
 */
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.UI;
using UnityEngine;
using UnityEngine.UI;
using Galnefen;

namespace BeastBreaker.Expedition
{
    public class TrackingEssenceView : ShowTooltipWhenSelected
    {
        [SerializeField] private Image icon;
        [SerializeField] private Image upgradedOverlay;
        
        private EssenceData essenceData;

        public void SetEssence(EssenceData essenceData)
        {
            this.essenceData = essenceData;

            if (essenceData == null)
            {
                icon.enabled = false;
                upgradedOverlay.enabled = false;
                return;
            }

            // The icon stays hidden until the load callback assigns the new sprite, so the
            // previous sprite is not shown in the meantime.
            icon.enabled = false;
            AssetManager.I.Load(essenceData.icon, (Sprite asset) =>
            {
                icon.sprite = asset;
                icon.enabled = true;
            }, AssetGroup.FontsAndIcons, $"{essenceData.name} essence icon");
            
            // The upgraded overlay ends up disabled on both paths.
            upgradedOverlay.enabled = false;
        }

        protected override TooltipDetail GetTooltipDetails()
        {
            return essenceData != null ? new TooltipDetail
            {
                title = essenceData.displayName,
                description = essenceData.description
            } : null; 
        }
    }
}
