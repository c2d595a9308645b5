using System;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using Galnefen;
using UnityAsync;
using UnityEngine;

namespace BeastBreaker.Dialogue
{
    /// <summary>
    /// Overlay that plays conversations over the map: each line is shown (printed, and held in
    /// currentLine) until the confirm button moves on to the next. While it plays, its button group
    /// holds the focus, so the press that moves a line on reaches no other button.
    /// </summary>
    public class DialogueOverlayController : MonoBehaviour
    {
        [SerializeField] private ToggleButtonGroup buttonGroup;

        public string currentLine;

        private TaskCompletionSource<bool> confirm;

        /// <summary>
        /// Resolves after the last line; the group that had the focus gets it back, with its
        /// selection, on the next frame, so the last confirm does nothing else.
        /// </summary>
        public async Task PlayConversation(AssetReferenceDialogueData dialogue, DialogueBackground background, bool autoAdvance)
        {
            var previous = ToggleButtonGroup.GetFocusedGroup(buttonGroup.layer);
            var previousToggle = previous?.selectedToggle;
            ToggleButtonGroup.RegisterPendingFocus(buttonGroup, int.MaxValue);
            var data = await AssetManager.I.Load<DialogueData>(dialogue, AssetGroup.DialogueOverlay, "dialogue data");
            foreach (var line in data.lines)
            {
                currentLine = $"{line.speaker}: {line.text}";
                Console.WriteLine("[dialogue] " + currentLine);
                await (confirm = new TaskCompletionSource<bool>()).Task;
            }
            currentLine = null;
            await Await.NextUpdate();
            ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
            buttonGroup.LoseFocus();
            if (previous != null && previous.isActiveAndEnabled) previous.Focus(previousToggle);
        }

        private void Update()
        {
            // Read in Update, while the frame's confirm is still down; the next line is shown
            // after this frame's Update, so one press moves on one line.
            if (confirm != null && GalnefenInput.I.IsConfirmButtonDown())
            {
                var pending = confirm;
                confirm = null;
                pending.SetResult(true);
            }
        }
    }
}
