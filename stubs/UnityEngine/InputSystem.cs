// Stand-in for the Unity engine: UnityEngine.InputSystem.InputAction, raised by the host with Trigger().
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public class InputAction
    {
        public InputAction(string name = null) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> performed;

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        /// <summary>Host: the action fires (performed is raised only while enabled).</summary>
        public void Trigger()
        {
            if (enabled) performed?.Invoke(new CallbackContext(this));
        }

        public override string ToString() => name ?? "<unnamed>";

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action) { this.action = action; }
            public InputAction action { get; }
            public bool performed => true;
        }
    }
}
