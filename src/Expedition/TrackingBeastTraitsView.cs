/*
 * Beast info panel shown while tracking. SetBeastStats stores the stats and element and resets
 * every part to unknown. The Reveal methods then uncover the element, the four numeric stats or
 * each modifier separately, or all of them together. Strength and weakness slots are shown only
 * when their modifier type is not None, and their tooltip comes from the modifier's condition
 * type. While enabled, the panel forwards the button group's navigation away, leftward or by lost
 * focus, through onNavigateAway.
 */
using System;
using BeastBreaker.Beasts;
using BeastBreaker.Data;
using BeastBreaker.Resources;
using UnityEngine;
using UnityEngine.UI;
using Galnefen;
using Galnefen.Localization;

namespace BeastBreaker.Expedition
{
    
    public class TrackingBeastTraitsView : MonoBehaviour
    {
        /// <summary>
        /// Raised only while enabled, because the group events are subscribed in OnEnable and
        /// removed in OnDisable.
        /// </summary>
        public Action onNavigateAway;
        
        public ToggleButtonGroup buttonGroup;

        [SerializeField]
        private TextView nameLabel = default;

        [SerializeField]
        private BeastElementView elementView = default;
        
        [SerializeField]
        private TrackingBeastTraitView strengthView = default;
        
        [SerializeField]
        private TrackingBeastTraitView weaknessView = default;
        
        [SerializeField]
        private ResourceView lvlView = default;
        
        [SerializeField]
        private ResourceView atkView = default;
        
        [SerializeField]
        private ResourceView grwView = default;
        
        [SerializeField]
        private ResourceView ramView = default;
        
        [SerializeField]
        private BeastElement unknownElement = default;

        [Header("Strings")]
        [SerializeField]
        private TooltipData tauntTooltip = default;
        
        [SerializeField]
        private TooltipData stunTooltip = default;
        
        [SerializeField]
        private TooltipData drainTooltip = default;
        
        [SerializeField]
        private TooltipData scarTooltip = default;

        /// <summary>
        /// Kept so the later Reveal calls can show values without being handed them again. It is
        /// null until SetBeastStats runs, so reveals need that call first.
        /// </summary>
        public BeastStats stats { get; private set; }
        
        public BeastElement element { get; private set; }

        private void OnEnable()
        {
            buttonGroup.onNavigateAwayLeft += OnNavigateAway;
            buttonGroup.onLoseFocus += OnNavigateAway;
        }

        private void OnDisable()
        {
            buttonGroup.onNavigateAwayLeft -= OnNavigateAway;
            buttonGroup.onLoseFocus -= OnNavigateAway;
        }

        public void SetBeastStats(string displayName, BeastStats stats, BeastElement element)
        {
            this.stats = stats;
            this.element = element;
            nameLabel.localizedString = displayName;

            // A hidden slot still receives data on the next lines.
            strengthView.gameObject.SetActive(stats.strengthModifier.type != BeastModifier.Type.None);
            weaknessView.gameObject.SetActive(stats.weaknessModifier.type != BeastModifier.Type.None);
            // SetData resets a slot to unknown only for a non-null tooltip. A condition type with
            // no mapping yields null, so that slot keeps its earlier reveal state.
            strengthView.SetData(GetConditionTooltip(stats.strengthModifier.conditionType));
            weaknessView.SetData(GetConditionTooltip(stats.weaknessModifier.conditionType));

            // A placeholder element is shown until RevealElement.
            elementView.SetElement(unknownElement);
            lvlView.DisplayUnknown();
            ramView.DisplayUnknown();
            atkView.DisplayUnknown();
            grwView.DisplayUnknown();
        }

        public void RevealAll()
        {
            RevealElement();
            RevealStats();
            strengthView.SetRevealed(true);
            weaknessView.SetRevealed(true);
        }
        
        public void RevealElement()
        {
            elementView.SetElement(element);
        }

        public void RevealStats()
        {
            // Field names differ from stat names: ram shows aggro, atk shows strength and grw
            // shows defense.
            lvlView.SetResource(stats.level);   
            ramView.SetResource(stats.aggro);
            atkView.SetResource(stats.strength);
            grwView.SetResource(stats.defense);
        }

        public void RevealModifier(BeastModifier.Type type)
        {
            // Any other type, such as None, does nothing.
            switch (type)
            {
                case BeastModifier.Type.Strength:
                    strengthView.SetRevealed(true);
                    break;
                case BeastModifier.Type.Weakness:
                    weaknessView.SetRevealed(true);
                    break;
            }
        }

        private TooltipData GetConditionTooltip(BeastConditionType conditionType)
        {
            // Mapping: Damaged gives taunt, Attack gives stun, Defense gives scar and Indirect
            // gives drain. Any other condition gives null.
            switch (conditionType)
            {
                case BeastConditionType.Damaged:
                    return tauntTooltip;
                case BeastConditionType.Attack:
                    return stunTooltip;
                case BeastConditionType.Defense:
                    return scarTooltip;
                case BeastConditionType.Indirect:
                    return drainTooltip;
            }
            return null;
        }

        private void OnNavigateAway()
        {
            onNavigateAway?.Invoke();
        }
    }
}
