using System.Collections.Generic;
using System.Threading.Tasks;
using Galnefen;
using UnityEngine;

namespace BeastBreaker.DebugTools
{
    /// <summary>
    /// The debug panel: one button per tool, named after it, that runs the tool. Tools ask for
    /// input through a choice popup (one button per choice) or a value popup (a typed number,
    /// given through SubmitValue).
    /// </summary>
    public class DebugToolViewController : MonoBehaviour
    {
        /// <summary>The buttons of the open choice popup; empty when none is open.</summary>
        public List<ToggleButton> choiceButtons = new List<ToggleButton>();

        private GameObject choicePopup;
        private TaskCompletionSource<int> valuePopup;

        public bool isValuePopupOpen => valuePopup != null;

        public void Initialize(DebugTool[] tools)
        {
            foreach (var tool in tools)
            {
                AddButton(tool.name, transform).onConfirm += tool.Execute;
            }
        }

        /// <summary>
        /// Completes with the index of the chosen button, and closes the popup.
        /// </summary>
        public Task<int> ShowChoicePopup(string[] choices)
        {
            CloseChoicePopup();
            var chosen = new TaskCompletionSource<int>();
            choicePopup = new GameObject("Choice Popup");
            choicePopup.transform.SetParent(transform, false);
            for (int i = 0; i < choices.Length; i++)
            {
                int index = i;
                var button = AddButton(choices[i], choicePopup.transform);
                button.onConfirm += () =>
                {
                    CloseChoicePopup();
                    chosen.TrySetResult(index);
                };
                choiceButtons.Add(button);
            }
            return chosen.Task;
        }

        /// <summary>
        /// Completes with the number given to SubmitValue.
        /// </summary>
        public Task<int> ShowValuePopup()
        {
            valuePopup = new TaskCompletionSource<int>();
            return valuePopup.Task;
        }

        /// <summary>
        /// The value popup's entry: a non-number is refused with a message and the popup stays open.
        /// </summary>
        public void SubmitValue(string text)
        {
            if (valuePopup == null)
            {
                Debug.LogWarning("No value popup is open");
                return;
            }
            if (!int.TryParse(text?.Trim(), out int value))
            {
                Debug.LogWarning($"\"{text}\" is not a number");
                return;
            }
            var popup = valuePopup;
            valuePopup = null;
            popup.SetResult(value);
        }

        private void CloseChoicePopup()
        {
            if (choicePopup != null) Destroy(choicePopup);
            choicePopup = null;
            choiceButtons.Clear();
        }

        private static ToggleButton AddButton(string label, Transform parent)
        {
            var buttonObject = new GameObject(label);
            buttonObject.transform.SetParent(parent, false);
            return buttonObject.AddComponent<ToggleButton>();
        }
    }
}
