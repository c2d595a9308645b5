// Stand-in for the game maker's framework (Galnefen): ToggleButton, a selectable button that
// confirms (click or gamepad confirm on its focused group) and toggles on/off with selection.
using System;
using UnityEngine;

namespace Galnefen
{
    public class ToggleButton : MonoBehaviour
    {
        public event Action onConfirm;
        public event Action<bool> onToggle;

        /// <summary>An unusable button can still be selected, but ignores confirm.</summary>
        public bool isUsable = true;
        public bool interactable = true;
        /// <summary>The group it belongs to: the nearest group above it, or the one that listed it last.</summary>
        public ToggleButtonGroup group;

        public bool isSelected { get; private set; }

        private void Awake()
        {
            if (group != null) return;
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.GetComponent<ToggleButtonGroup>();
                if (found != null) { group = found; break; }
            }
        }

        // ---- host API ----

        /// <summary>Host: a click; selects the button, then confirms it if it can be used.</summary>
        public void Click()
        {
            if (!gameObject.activeInHierarchy || !enabled) return;
            Select();
            Confirm();
        }

        /// <summary>Host (or navigation): selects this button in its group; raises onToggle(true).</summary>
        public void Select()
        {
            if (group != null) group.SetSelected(this);
            else SetSelectedState(true);
        }

        internal void Confirm()
        {
            if (!isUsable || !interactable || !enabled || !gameObject.activeInHierarchy) return;
            // A CanvasGroup above the button that is not interactable blocks it, as in Unity UI.
            for (var t = transform; t != null; t = t.parent)
            {
                var canvasGroup = t.GetComponent<CanvasGroup>();
                if (canvasGroup != null && !canvasGroup.interactable) return;
            }
            onConfirm?.Invoke();
        }

        internal void Announce() => onToggle?.Invoke(true);

        internal void SetSelectedState(bool selected)
        {
            if (isSelected == selected) return;
            isSelected = selected;
            onToggle?.Invoke(selected);
        }
    }
}
