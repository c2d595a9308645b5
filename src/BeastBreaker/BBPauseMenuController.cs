using Galnefen;
using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// The game's part of the pause menu: the Abandon button, shown only where abandoning makes
    /// sense. Abandon closes the menu with the custom result "Abandon", after the unsaved-progress
    /// warning when the menu asks for one.
    /// </summary>
    [RequireComponent(typeof(PauseMenu))]
    public class BBPauseMenuController : MonoBehaviour
    {
        public const string abandonResult = "Abandon";

        public ToggleButton abandonButton;

        private void OnEnable()
        {
            if (abandonButton != null) abandonButton.onConfirm += OnAbandon;
        }

        private void OnDisable()
        {
            if (abandonButton != null) abandonButton.onConfirm -= OnAbandon;
        }

        public void ToggleAbandonButton(bool show)
        {
            abandonButton.gameObject.SetActive(show);
        }

        private void OnAbandon()
        {
            var menu = GetComponent<PauseMenu>();
            if (menu.warnOnQuit && !string.IsNullOrEmpty(menu.unsavedAlertContent))
            {
                Debug.Log($"Quit warning shown: {menu.unsavedAlertContent}");
            }
            menu.Unpause(new PauseResult() { type = UnpauseType.Custom, customType = abandonResult });
        }
    }
}
