using System.Threading.Tasks;
using BeastBreaker.Data.Equipment;
using Galnefen;
using UnityEngine;

namespace BeastBreaker.UI
{
    /// <summary>
    /// Equipment inspector: shows one item (held in `shownText`) and resolves when the player
    /// confirms, cancels or presses the close button (in a button group of its own).
    /// </summary>
    public class InspectEquipmentController : MonoBehaviour
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private ToggleButton closeButton;
        [SerializeField] private ToggleButtonGroup buttonGroup;

        public string shownText;

        private TaskCompletionSource<bool> closed;

        private void OnEnable()
        {
            closeButton.onConfirm += Close;
        }

        private void OnDisable()
        {
            closeButton.onConfirm -= Close;
        }

        public void OverrideCamera(Camera camera)
        {
            canvas.worldCamera = camera;
        }

        public Task Resolve(Equipment equipment, bool upgraded)
        {
            shownText = $"{equipment.displayName}{(upgraded ? " (upgraded)" : "")}: {equipment.description}";
            Debug.Log("Inspecting " + shownText);
            closed = new TaskCompletionSource<bool>();
            // The inspector holds the focus while open, so no other view takes input under it.
            buttonGroup.Focus(closeButton);
            return closed.Task;
        }

        private void Update()
        {
            if (GalnefenInput.I.IsConfirmButtonDown() || GalnefenInput.I.IsCancelButtonDown()) Close();
        }

        private void Close()
        {
            buttonGroup.LoseFocus();
            closed?.TrySetResult(true);
        }
    }
}
