using System;
using System.Threading.Tasks;
using Galnefen;
using UnityEngine;

namespace BeastBreaker
{
    public enum UnpauseType
    {
        Resume,
        Custom,
    }

    public class PauseResult
    {
        public UnpauseType type;
        public string customType;

        public override string ToString() => type == UnpauseType.Custom ? $"{type} \"{customType}\"" : type.ToString();
    }

    /// <summary>
    /// The pause menu: ResolvePause opens it and finishes with the result of the button that
    /// closed it (Resume, or a custom button such as the game's Abandon). The caller owns
    /// Time.timeScale.
    /// </summary>
    public class PauseMenu : MonoBehaviour
    {
        public ToggleButton resumeButton;

        public bool warnOnQuit;
        public string unsavedAlertContent;

        private TaskCompletionSource<PauseResult> pending;

        private void OnEnable()
        {
            if (resumeButton != null) resumeButton.onConfirm += OnResume;
        }

        private void OnDisable()
        {
            if (resumeButton != null) resumeButton.onConfirm -= OnResume;
        }

        /// <summary>
        /// Opens the menu and waits for a button. With disableGameInput the game's own input is
        /// switched off while the menu is open.
        /// </summary>
        public async Task<PauseResult> ResolvePause(bool disableGameInput)
        {
            var completion = pending = new TaskCompletionSource<PauseResult>();
            gameObject.SetActive(true);
            Debug.Log("Pause menu opened");
            if (disableGameInput) GalnefenInput.I.AddDisableRequest();

            try
            {
                return await completion.Task;
            }
            finally
            {
                if (disableGameInput) GalnefenInput.I.RemoveDisableRequest();
                pending = null;
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Closes an open menu with the given result.
        /// </summary>
        public void Unpause(PauseResult result)
        {
            if (pending == null) return;
            Debug.Log($"Pause menu closed: {result}");
            pending.TrySetResult(result);
        }

        private void OnResume()
        {
            Unpause(new PauseResult() { type = UnpauseType.Resume });
        }
    }
}
