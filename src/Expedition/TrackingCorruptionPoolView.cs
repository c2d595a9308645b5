/*
 * Shows one beast buff of a region as a label, an icon and an absorbed marker, with a pop effect
 * when the buff is destroyed or first activated. Init subscribes to the region stats'
 * onUpdateBuff. It unsubscribes any earlier region first, so a pooled view that is reused is never
 * subscribed twice. Every update event is filtered down to this view's buff. Tooltip text comes
 * from per-type BuffData: unknown buffs use unknownBuffData, wasActivated picks the absorbed or
 * unabsorbed entry, and destroyed buffs have none.
 */
using System;
using System.Linq;
using BeastBreaker.Data;
using BeastBreaker.UI;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.Localization;

namespace BeastBreaker.Expedition
{
    public class TrackingCorruptionPoolView : ShowTooltipWhenSelected
    {
        /// <summary>
        /// One inspector entry per buff type, holding the tooltip for each absorbed state.
        /// </summary>
        [Serializable]
        public class BuffData
        {
            public RegionStats.BeastBuffType type;
            public TooltipData absorbedTooltip;
            public TooltipData unabsorbedTooltip;
        }

        [SerializeField]
        private Galnefen.Localization.TextView label = default;

        [SerializeField]
        private GameObject absorbedObject = default;

        [SerializeField]
        private Image icon = default;

        [SerializeField]
        private CanvasPopper canvasPopper;
        
        [Header("Assets")]
        [SerializeField]
        private BuffData unknownBuffData = default;

        [SerializeField]
        private BuffData[] buffData = default;

        [SerializeField]
        private Sprite iconSpriteUnknown = default;

        [SerializeField]
        private Color textColorNormal = default;

        [SerializeField]
        private Color textColorAbsorbed = default;

        [Header("Strings")]
        [SerializeField]
        private string destroyedString = "Destroyed";
        
        private Region region;
        private RegionStats.BeastBuff buff;
        /// <summary>
        /// Local flag so the activation pop plays once per Init, although UpdateDisplay runs on
        /// every buff update.
        /// </summary>
        private bool wasActivated = false;

        protected override void Awake()
        {
            base.Awake();
        }
        
        public void Init(Region region, RegionStats.BeastBuff buff)
        {
            if (this.region != null)
            {
                this.region.stats.onUpdateBuff -= UpdateDisplay;
                this.region = null;
            }

            this.buff = buff;
            this.region = region;
            region.stats.onUpdateBuff += UpdateDisplay;
            wasActivated = false;
            // Draws the first state at once. The flag was just reset, so a buff that is already
            // activated pops here.
            UpdateDisplay(buff);
        }

        private void OnDestroy()
        {
            if (region != null)
            {
                region.stats.onUpdateBuff -= UpdateDisplay;
            }
        }

        private void UpdateDisplay(RegionStats.BeastBuff buff)
        {
            // Reference comparison, because the event fires for any buff in the region.
            if (buff != this.buff)
            {
                return;
            }
            
            // A destroyed buff pops on each update it receives and only its label changes. The
            // icon and absorbed marker keep their last state.
            if (buff.wasDestroyed)
            {
                canvasPopper.Pop();
                label.SetString(destroyedString);
            }
            else
            {
                // GetTooltip returns null only for destroyed buffs, which this branch excludes.
                label.SetString(GetTooltip(buff).GetShortName());
                icon.sprite = buff.isUnknown ? iconSpriteUnknown : RegionViewController.I.GetBeastBuffSprite(buff.type);
                absorbedObject.SetActive(buff.wasActivated);
                if (buff.wasActivated && !wasActivated)
                {
                    canvasPopper.Pop();
                    wasActivated = true;
                }
            }
        }

        private BuffData GetBuffData(RegionStats.BeastBuffType type)
        {
            // Returns the first entry whose type matches, or null if none does.
            return buffData.FirstOrDefault(x => x.type == type);
        }

        private TooltipData GetTooltip(RegionStats.BeastBuff buff)
        {
            // The lookup runs before the destroyed check, but its result is not used for destroyed
            // buffs.
            var buffData = buff.isUnknown ? unknownBuffData : GetBuffData(buff.type);
            if (buff.wasDestroyed)
            {
                return null;
            }
            if (buff.wasActivated)
            {
                return buffData.absorbedTooltip;
            }
            return buffData.unabsorbedTooltip;
        }
        
        protected override TooltipDetail GetTooltipDetails()
        {
            var tooltipData = GetTooltip(buff);
            if (tooltipData != null)
            {
                return tooltipData.details;
            }
            return null;
        }
    }
}
