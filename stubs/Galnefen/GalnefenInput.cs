// Stand-in for the game maker's framework (Galnefen): GalnefenInput, the input facade. Nothing
// reads devices here; the host feeds it (Press, PressConfirm, PressCancel, SetPointer) and every
// press is visible for one frame: it is cleared at the end of the frame it was visible in.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Galnefen
{
    public class GalnefenInput
    {
        /// <summary>A pointer (mouse or touch) over the screen.</summary>
        public struct Pointer
        {
            public Vector2 screenPosition;
        }

        private static GalnefenInput instance;
        public static GalnefenInput I => instance ??= new GalnefenInput();

        private readonly Dictionary<string, InputAction> actions = new();
        private readonly HashSet<InputAction> processing = new();
        private readonly HashSet<string> pressed = new();
        private bool confirm, cancel;
        private int disableRequests;
        private Vector2? pointer;

        private bool isDisabled => disableRequests > 0;

        /// <summary>The action at a path such as "Tracking/Interact"; one action per path.</summary>
        public InputAction GetAction(string path)
        {
            if (!actions.TryGetValue(path, out var action))
            {
                action = new InputAction(path);
                actions[path] = action;
            }
            return action;
        }

        public void StartProcessingAction(InputAction action)
        {
            if (action == null || !processing.Add(action)) return;
            action.Enable();
        }

        public void StopProcessingAction(InputAction action)
        {
            if (action == null || !processing.Remove(action)) return;
            action.Disable();
        }

        public bool IsActionDown(string path) => !isDisabled && pressed.Contains(path);

        public bool IsActionTriggered(string path) => !isDisabled && pressed.Contains(path);

        public bool IsConfirmButtonDown() => !isDisabled && confirm;

        public bool IsCancelButtonDown() => !isDisabled && cancel;

        public bool hasActivePointer => pointer.HasValue;

        public Pointer? currentPointer => pointer.HasValue ? new Pointer { screenPosition = pointer.Value } : null;

        /// <summary>Disable requests are counted: input works again once each one is removed.</summary>
        public void AddDisableRequest() => disableRequests++;

        public void RemoveDisableRequest()
        {
            if (disableRequests > 0) disableRequests--;
            else Debug.LogWarning("GalnefenInput: RemoveDisableRequest without a matching AddDisableRequest");
        }

        // ---- host API ----

        /// <summary>Host: the action at this path is pressed during the next frame; a processed action is also triggered.</summary>
        public void Press(string path)
        {
            pressed.Add(path);
            GalnefenLoop.Ensure();
            if (!isDisabled && actions.TryGetValue(path, out var action) && processing.Contains(action))
                action.Trigger();
        }

        /// <summary>Host: the confirm button (gamepad A / Enter) is down during the next frame.</summary>
        public void PressConfirm()
        {
            confirm = true;
            GalnefenLoop.Ensure();
        }

        /// <summary>Host: the cancel button (gamepad B / Escape) is down during the next frame.</summary>
        public void PressCancel()
        {
            cancel = true;
            GalnefenLoop.Ensure();
        }

        /// <summary>Host: moves the pointer to a screen position; null means no active pointer.</summary>
        public void SetPointer(Vector2? screenPosition) => pointer = screenPosition;

        /// <summary>Host: forgets all input state (a fresh instance); call it after EngineHost.Reset.</summary>
        public static void Reset() => instance = null;

        internal void EndFrame()
        {
            pressed.Clear();
            confirm = cancel = false;
        }
    }
}
