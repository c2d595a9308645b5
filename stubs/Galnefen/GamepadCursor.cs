// Stand-in for the game maker's framework (Galnefen): GamepadCursor, the virtual cursor a gamepad
// moves over the map, kept inside its extents; pushing past a side edge raises an event.
using System;
using UnityEngine;

namespace Galnefen
{
    public class GamepadCursor : MonoBehaviour
    {
        /// <summary>True while the cursor (not the pointer) drives the map; separate from Behaviour.enabled.</summary>
        public bool isEnabled;

        public event Action onPushLeftExtent;
        public event Action onPushRightExtent;

        private bool hasExtents;
        private float bottom, top, right, left;

        public void EnableExtents(float bottom, float top, float right, float left)
        {
            this.bottom = bottom;
            this.top = top;
            this.right = right;
            this.left = left;
            hasExtents = true;
            transform.position = Clamp(transform.position, out _, out _);
        }

        // ---- host API ----

        /// <summary>Host: the stick moves the cursor by delta (world units) while it is active and enabled.</summary>
        public void Move(Vector2 delta)
        {
            if (!enabled || !gameObject.activeInHierarchy) return;
            var position = transform.position;
            position = new Vector3(position.x + delta.x, position.y + delta.y, position.z);
            if (!hasExtents)
            {
                transform.position = position;
                return;
            }
            transform.position = Clamp(position, out bool pushedLeft, out bool pushedRight);
            if (pushedLeft) onPushLeftExtent?.Invoke();
            if (pushedRight) onPushRightExtent?.Invoke();
        }

        /// <summary>The extents are taken as named by the caller, whichever way the axes run.</summary>
        private Vector3 Clamp(Vector3 position, out bool pushedLeft, out bool pushedRight)
        {
            float leftSide = Math.Sign(left - right);
            pushedLeft = (position.x - left) * leftSide > 0f;
            pushedRight = (position.x - right) * -leftSide > 0f;
            float x = Math.Clamp(position.x, Math.Min(left, right), Math.Max(left, right));
            float y = Math.Clamp(position.y, Math.Min(bottom, top), Math.Max(bottom, top));
            return new Vector3(x, y, position.z);
        }
    }
}
