// Stand-in for the game maker's framework (Galnefen): ToggleButtonGroup, keyboard/gamepad focus.
// One group at a time holds focus per layer ("Default"); groups may register for pending focus,
// which is resolved by priority at the end of a frame once the group is active.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galnefen
{
    public class ToggleButtonGroup : MonoBehaviour
    {
        private class PendingFocus
        {
            public ToggleButtonGroup group;
            public int priority;
            public int order;
        }

        private static readonly Dictionary<string, ToggleButtonGroup> focusedGroups = new();
        private static readonly List<PendingFocus> pending = new();
        private static int pendingCounter;

        public string layer = "Default";
        /// <summary>Selected when the group takes focus without a toggle named.</summary>
        public ToggleButton defaultSelection;

        public event Action onNavigateAwayLeft;
        public event Action onNavigateAwayRight;
        public event Action onLoseFocus;

        public bool isFocused { get; private set; }
        public ToggleButton selectedToggle { get; private set; }

        private List<ToggleButton> toggles = new();
        private int focusPriority;

        // ---- focus per layer ----

        public static bool IsAnythingFocusedOrPending(string layer)
        {
            return GetFocusedGroup(layer) != null
                || pending.Any(p => p.group != null && p.group.layer == layer && p.group.IsActive());
        }

        public static ToggleButtonGroup GetFocusedGroup(string layer)
        {
            if (!focusedGroups.TryGetValue(layer, out var group)) return null;
            if (group != null && group.isFocused) return group;
            focusedGroups.Remove(layer);
            return null;
        }

        /// <summary>
        /// The group takes focus at the end of a frame once it is active, unless a pending group
        /// with a higher priority is waiting or a group focused with a higher priority holds it.
        /// </summary>
        public static void RegisterPendingFocus(ToggleButtonGroup group, int priority = 0)
        {
            if (group == null) return;
            UnregisterPendingFocus(group);
            pending.Add(new PendingFocus { group = group, priority = priority, order = ++pendingCounter });
            GalnefenLoop.Ensure();
        }

        public static void UnregisterPendingFocus(ToggleButtonGroup group)
        {
            pending.RemoveAll(p => ReferenceEquals(p.group, group));
        }

        public static void LoseFocusAll()
        {
            foreach (var group in focusedGroups.Values.ToList())
                if (group != null) group.LoseFocus();
            focusedGroups.Clear();
        }

        internal static void ResolvePending()
        {
            pending.RemoveAll(p => p.group == null);
            foreach (var layer in pending.Select(p => p.group.layer).Distinct().ToList())
            {
                var best = pending.Where(p => p.group.layer == layer && p.group.IsActive())
                                  .OrderByDescending(p => p.priority).ThenByDescending(p => p.order)
                                  .FirstOrDefault();
                if (best == null) continue;
                var current = GetFocusedGroup(layer);
                if (current == null || best.priority >= current.focusPriority)
                    best.group.TakeFocus(null, best.priority);
            }
        }

        // ---- the group ----

        /// <summary>Takes focus now and selects the toggle given, else defaultSelection, else the first usable toggle.</summary>
        public void Focus(ToggleButton toggle = null) => TakeFocus(toggle, int.MinValue);

        /// <summary>Gives up focus and raises onLoseFocus; with deselect the selection is cleared too.</summary>
        public void LoseFocus(bool deselect = false)
        {
            if (deselect) SetSelected(null);
            if (!isFocused) return;
            isFocused = false;
            if (focusedGroups.TryGetValue(layer, out var group) && ReferenceEquals(group, this))
                focusedGroups.Remove(layer);
            onLoseFocus?.Invoke();
        }

        /// <summary>
        /// Lists the active toggles under root (default: this object) in hierarchy order, which is
        /// the layout order; toggles under another group are left to that group.
        /// </summary>
        public void BuildSortedToggleList(RectTransform root = null)
        {
            toggles = new List<ToggleButton>();
            Collect(root != null ? root : transform);
            foreach (var toggle in toggles) toggle.group = this;
            if (selectedToggle != null && !toggles.Contains(selectedToggle))
                SetSelected(isFocused ? FirstSelectable() : null);
        }

        private void Collect(Transform node)
        {
            if (!node.gameObject.activeInHierarchy) return;
            var other = node.GetComponent<ToggleButtonGroup>();
            if (other != null && other != this) return;
            var toggle = node.GetComponent<ToggleButton>();
            if (toggle != null) toggles.Add(toggle);
            for (int i = 0; i < node.childCount; i++) Collect(node.GetChild(i));
        }

        private void TakeFocus(ToggleButton toggle, int priority)
        {
            var previous = GetFocusedGroup(layer);
            focusedGroups[layer] = this;
            isFocused = true;
            focusPriority = priority;
            UnregisterPendingFocus(this);
            if (previous != null && previous != this) previous.LoseFocus();

            if (toggles.Count == 0) BuildSortedToggleList();
            var target = toggle ?? (IsSelectable(defaultSelection) ? defaultSelection : FirstSelectable());
            // Taking focus announces the selection, also when the toggle was selected already.
            if (target != null && target == selectedToggle) target.Announce();
            else SetSelected(target);
        }

        private ToggleButton FirstSelectable()
        {
            return toggles.FirstOrDefault(t => IsSelectable(t) && t.isUsable) ?? toggles.FirstOrDefault(IsSelectable);
        }

        private static bool IsSelectable(ToggleButton toggle) => toggle != null && toggle.gameObject.activeInHierarchy;

        private bool IsActive() => enabled && gameObject.activeInHierarchy;

        internal void SetSelected(ToggleButton toggle)
        {
            if (toggle == selectedToggle) return;
            var previous = selectedToggle;
            selectedToggle = toggle;
            if (previous != null) previous.SetSelectedState(false);
            if (toggle != null) toggle.SetSelectedState(true);
        }

        private void Update()
        {
            // Gamepad confirm goes to the selected toggle of the focused group.
            if (isFocused && selectedToggle != null && GalnefenInput.I.IsConfirmButtonDown())
                selectedToggle.Confirm();
        }

        private void OnDisable()
        {
            // A group that goes away drops its focus quietly.
            if (!isFocused) return;
            isFocused = false;
            if (focusedGroups.TryGetValue(layer, out var group) && ReferenceEquals(group, this))
                focusedGroups.Remove(layer);
        }
    }
}
