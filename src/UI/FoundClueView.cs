using System.Threading.Tasks;
using BeastBreaker.Data;
using Galnefen;
using UnityEngine;

namespace BeastBreaker.UI
{
    /// <summary>
    /// "Clue found" overlay: shows the expedition's quest clue (held in `shownText`) and resolves
    /// when the player confirms.
    /// </summary>
    public class FoundClueView : MonoBehaviour
    {
        public string shownText;

        private TaskCompletionSource<bool> dismissed;

        /// <summary>
        /// cluesFound does not count this clue yet, so it is clue cluesFound + 1.
        /// </summary>
        public Task Resolve(ExpeditionData expedition)
        {
            var clues = expedition.quest.clues;
            shownText = $"Clue {expedition.cluesFound + 1} of {clues.count} found: {clues.name}. {clues.description}";
            Debug.Log(shownText);
            dismissed = new TaskCompletionSource<bool>();
            return dismissed.Task;
        }

        private void Update()
        {
            if (dismissed != null && GalnefenInput.I.IsConfirmButtonDown()) dismissed.TrySetResult(true);
        }
    }
}
