/*
 * One strength or weakness slot in the beast tracking panel. The label and tooltip read as unknown
 * until the slot is revealed. SetData stores the tooltip source and resets the slot to unknown.
 * SetRevealed switches the background and the format string. The tooltip base class pulls
 * GetTooltipDetails when the slot is selected.
 */
using BeastBreaker.Beasts;
using BeastBreaker.Data;
using BeastBreaker.UI;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.Localization;

namespace BeastBreaker.Expedition
{
    public class TrackingBeastTraitView : ShowTooltipWhenSelected
    {
        [SerializeField]
        private TextView label = default;

        [SerializeField]
        private Image revealedBg = default;
        
        [SerializeField]
        private string unknownString = default;
        
        [SerializeField]
        private string revealedString = default;

        [SerializeField]
        private TooltipData unknownTooltip = default;

        /// <summary>
        /// May be null when the beast's condition has no matching tooltip.
        /// </summary>
        private TooltipData tooltipData = default;

        private bool isRevealed;

        public void SetData(TooltipData tooltip)
        {
            tooltipData = tooltip;
            // With a null tooltip the view is left unchanged.
            if (tooltip != null)
            {
                // New data starts unknown, even on a slot that was revealed for another beast.
                SetRevealed(false);
            }
        }

        public void SetRevealed(bool isRevealed)
        {
            this.isRevealed = isRevealed;
            revealedBg.enabled = isRevealed;
            // The short name is passed in both states. The ?. operator gives null when no tooltip
            // is set.
            label.SetString(isRevealed ? revealedString : unknownString, tooltipData?.GetShortName());
        }

        protected override TooltipDetail GetTooltipDetails()
        {
            // While unrevealed, every slot shows the shared unknown tooltip, whatever its data.
            if (isRevealed == false)
            {
                return unknownTooltip.details;
            }

            return tooltipData.details;
        }
    }
}
