/*
 * Handles a pause request by freezing time, showing the shared pause menu with the quit warning
 * and abandon button enabled, and restoring time once the menu resolves. Choosing Abandon ends the
 * region with a Quit end condition.
 */
using BeastBreaker.Data;
using UnityEngine;
using Galnefen.Attributes;
using Galnefen;

namespace BeastBreaker.Expedition
{
    public class TrackingMenuController : MonoBehaviour
    {
        [Cached] public TrackingMenuView view;

        public string unsavedAlertContent = "Your progress on the current expedition will be lost. Are you sure you want to quit?";
        
        private void OnEnable()
        {
            view.onPause += OnPause;
        }

        private void OnDisable()
        {
            view.onPause -= OnPause;
        }
        
        private async void OnPause()
        {
            // A time scale of 0 also stops the view's menu shortcut, which fires only while time
            // scale is above zero.
            Time.timeScale = 0;

            var pauseMenu = await BBToolbox.I.GetPauseMenu();
            
            pauseMenu.warnOnQuit = true;
            pauseMenu.unsavedAlertContent = unsavedAlertContent;
            pauseMenu.GetComponent<BBPauseMenuController>().ToggleAbandonButton(true);
            var result = await pauseMenu.ResolvePause(true);

            Time.timeScale = 1;
            
            if (result.type == UnpauseType.Custom && result.customType == "Abandon")
            {
                RegionViewController.I.SetEndCondition(RegionEndCondition.Quit);
                RegionViewController.I.CompleteRegion();
            }
        }
    }
}
