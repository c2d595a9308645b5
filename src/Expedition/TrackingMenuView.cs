/*
 * Raises onPause from the menu button or the UI/Menu action. The action is ignored while the time
 * scale is zero, so it does not fire during a pause.
 */
using System;
using Galnefen;
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class TrackingMenuView : MonoBehaviour
    {
        public Action onPause;

        public ToggleButton menuButton;
        
        private void OnEnable()
        {
            menuButton.onConfirm += OnPause;
        }

        private void OnDisable()
        {
            menuButton.onConfirm -= OnPause;
        }

        private void Update()
        {
            if (GalnefenInput.I.IsActionTriggered("UI/Menu") && Time.timeScale > 0f)
            {
                OnPause();
            }
        }

        private void OnPause()
        {
            onPause?.Invoke();
        }
    }
}
