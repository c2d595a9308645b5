/*
 * Switches a panel between two modes: a choice mode listing one pooled button per companion, and a
 * prompt mode showing the chosen companion's name and ability description. Each mode turns
 * choiceObjects and promptObjects on or off opposite to each other and despawns every pooled
 * button. It then clears focus and rebuilds the toggle list. Companion clicks and the cancel
 * button are passed on as events to the controller.
 */
using System;
using System.Collections.Generic;
using Galnefen;
using Galnefen.Attributes;
using Galnefen.Localization;
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class CompanionView : MonoBehaviour
    {
        public PrefabPool buttonPool;
        public GameObject[] choiceObjects;
        public GameObject[] promptObjects;
        
        [Cached]
        public TextView promptHeaderStringEvent;
        [Cached]
        public TextView promptFieldStringEvent;

        public ToggleButton cancelButton;
        public ToggleButtonGroup toggleButtonGroup;

        public event Action<Companion> onClickCompanion;
        public event Action onClickCancel;

        private void OnEnable()
        {
            cancelButton.onConfirm += OnClickCancel;
        }

        private void OnDisable()
        {
            cancelButton.onConfirm -= OnClickCancel;
        }

        public void ShowCompanions(List<Companion> companions)
        {
            foreach (var choiceObject in choiceObjects)
            {
                choiceObject.SetActive(true);
            }
            foreach (var promptObject in promptObjects)
            {
                promptObject.SetActive(false);
            }

            // Clears earlier buttons so repeated calls don't accumulate them.
            buttonPool.DespawnAll();
            
            foreach (var companion in companions)
            {
                var button = buttonPool.Spawn<CompanionButtonView>();
                button.ShowCompanion(companion);
                // Assigned rather than added, so a reused pooled button carries only this one
                // handler.
                button.onClick = OnCompanionClick;
            }
        
            RefreshToggleGroup();
            
        }

        public void ShowPrompt(Companion companion)
        {
            promptHeaderStringEvent.localizedString = companion.displayName;
            promptFieldStringEvent.localizedString = companion.abilityDescription;
            foreach (var promptObject in promptObjects)
            {
                promptObject.SetActive(true);
            }
            foreach (var choiceObject in choiceObjects)
            {
                choiceObject.SetActive(false);
            }
            
            // Prompt mode shows no companion buttons.
            buttonPool.DespawnAll();
            RefreshToggleGroup();
        }

        private void RefreshToggleGroup()
        {
            // Clears focus, then rebuilds the sorted list from the group's children so navigation
            // matches the buttons now present.
            toggleButtonGroup.LoseFocus(true);
            toggleButtonGroup.BuildSortedToggleList(toggleButtonGroup.transform as RectTransform);
        }
        
        private void OnCompanionClick(Companion companion)
        {
            onClickCompanion?.Invoke(companion);
        }

        private void OnClickCancel()
        {
            onClickCancel?.Invoke();
        }
    }
}
