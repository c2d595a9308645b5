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
    /// currentLine) until the confirm button moves on to the next.
    /// </summary>
    public class DialogueOverlayController : MonoBehaviour
    {
        [SerializeField] private float autoAdvanceSeconds = 2f;

        public string currentLine;
        public DialogueBackground background;

        private TaskCompletionSource<bool> confirm;

        /// <summary>
        /// Resolves after the last line; with autoAdvance each line moves on by itself after
        /// autoAdvanceSeconds instead of waiting for confirm.
        /// </summary>
        public async Task PlayConversation(AssetReferenceDialogueData dialogue, DialogueBackground background, bool autoAdvance)
        {
            if (dialogue == null || !dialogue.RuntimeKeyIsValid())
            {
                Debug.LogWarning("Skipping a conversation without dialogue data");
                return;
            }
            this.background = background;
            var data = await AssetManager.I.Load<DialogueData>(dialogue, AssetGroup.DialogueOverlay, "dialogue data");
            foreach (var line in data.lines)
            {
                currentLine = $"{line.speaker}: {line.text}";
                Console.WriteLine("[dialogue] " + currentLine);
                if (autoAdvance) await Await.Seconds(autoAdvanceSeconds);
                else await (confirm = new TaskCompletionSource<bool>()).Task;
            }
            currentLine = null;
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
