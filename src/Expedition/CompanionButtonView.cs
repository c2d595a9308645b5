/*
 * Shows one companion as a selectable list button: its name, ability name, icon, whether it is
 * still usable, and a speech bubble when it has a dialogue script. ShowCompanion binds the button
 * to a companion and moves the onScriptChanged subscription from any previously bound one.
 * Confirming the button raises onClick only for an unused companion. Confirming the bubble plays
 * the dialogue and clears the script, and the resulting event hides the bubble again.
 */
using System;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.Shared;
using BeastBreaker.UI;
using Galnefen;
using Galnefen.Attributes;
using Galnefen.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BeastBreaker.Expedition
{
    public class CompanionButtonView : ShowTooltipWhenSelected
    {
        public Action<Companion> onClick;
        
        [Cached] public TextView nameStringEvent;
        [Cached] public TextView abilityStringEvent;
        [Cached] public ToggleButton speechBubble;
        
        [Cached] public Image icon;
        
        /// <summary>
        /// Tracked so that rebinding can unsubscribe from the old companion before subscribing to
        /// the new one.
        /// </summary>
        private Companion companion;

        protected override void OnEnable()
        {
            base.OnEnable();
            button.onConfirm += OnClick;
            speechBubble.onConfirm += OnTalk;
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            button.onConfirm -= OnClick;
            speechBubble.onConfirm -= OnTalk;
        }

        public void ShowCompanion(Companion companion)
        {
            // Pooled buttons get rebound, so without this a button would keep reacting to an
            // earlier companion's script changes.
            if (this.companion != null)
            {
                this.companion.onScriptChanged -= OnScriptChanged;
            }
            this.companion = companion;
            nameStringEvent.localizedString = companion.displayName;
            abilityStringEvent.localizedString = companion.abilityName;

            // A used companion leaves the button unusable, which both OnClick and
            // GetTooltipDetails check.
            button.isUsable = !companion.wasUsed;
            
            // Loads only when the reference has a valid key; the image stays disabled until the
            // loaded sprite has been assigned.
            if (companion.icon.RuntimeKeyIsValid())
            {
                icon.enabled = false;
                AssetManager.I.Load<Sprite>(companion.icon, asset =>
                {
                    icon.sprite = asset;
                    icon.enabled = true;
                }, name: companion.name + " companion tracking icon");
            }
            
            // Syncs the bubble with the current script once before listening for later changes.
            OnScriptChanged();
            companion.onScriptChanged += OnScriptChanged;
        }

        private void OnScriptChanged()
        {
            speechBubble.gameObject.SetActive(companion.dialogueScript != null);
            // Rebuilds the group's sorted toggle list so navigation reflects the bubble being
            // shown or hidden.
            speechBubble.group.BuildSortedToggleList(speechBubble.group.transform as RectTransform);
        }

        private void OnTalk()
        {
            if (companion.dialogueScript != null)
            {
                RegionViewController.I.dialogueController.PlayDialogue(new[] { companion.dialogueScript });
                speechBubble.group.LoseFocus(true);
                // Clearing the script raises onScriptChanged, which runs OnScriptChanged and hides
                // the bubble.
                companion.SetDialogueScript(null);
            }
        }

        private void OnClick()
        {
            OnDeselected();
            // An unusable button still loses its selection but does not report the click.
            if (button.isUsable)
                onClick?.Invoke(companion);
        }
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Don't fire if we're entering the button for the speech bubble
            if (eventData.pointerEnter == speechBubble.gameObject || eventData.pointerEnter.transform.parent == speechBubble.transform)
                return;
            
            base.OnPointerEnter(eventData);
        }
        
        protected override TooltipDetail GetTooltipDetails()
        {
            // A used companion shows no tooltip.
            if (!button.isUsable)
            {
                return null;
            }

            // Wraps the companion's data in an instance only so its tooltip detail can be built.
            var instance = new CompanionDataInstance { data = companion.data };
            return instance.GetTooltipDetail(true, true, false);
        }
    }
}
