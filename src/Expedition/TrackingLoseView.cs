/*
 * A lose screen whose return-home button raises onConfirm. While the view is enabled, its button
 * group is registered for pending focus and the settlement text is filled with the expedition's
 * location name.
 */
using System;
using BeastBreaker.Data;
using Galnefen;
using Galnefen.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BeastBreaker.Expedition
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TrackingLoseView : OpenCloseView
    {
        public Action onConfirm;

        [SerializeField] private TextView settlementText;
        [SerializeField] private ToggleButton returnHomeButton;
        [SerializeField] private ToggleButtonGroup toggleButtonGroup;
        
        protected override void OnEnable()
        {
            base.OnEnable();
            returnHomeButton.onConfirm += OnConfirm;

            // Priority 999 is passed for pending focus; the registration is removed again in
            // OnDisable.
            ToggleButtonGroup.RegisterPendingFocus(toggleButtonGroup, 999);
            
            settlementText.SetArguments(RegionViewController.I.expeditionData.locationName);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            returnHomeButton.onConfirm -= OnConfirm;
            ToggleButtonGroup.UnregisterPendingFocus(toggleButtonGroup);
        }

        private void OnConfirm()
        {
            onConfirm?.Invoke();
        }
    }
}
