using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// The map camera rig. Its transform is the anchor that position moves; the camera itself and
    /// its shaker sit on this object or a child of it.
    /// </summary>
    public class WorldCamera : VoSingleton<WorldCamera>
    {
        public Camera camera;
        public CameraShaker shaker;

        /// <summary>
        /// Moves the rig in the plane; its depth is kept.
        /// </summary>
        public Vector2 position
        {
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public override void Awake()
        {
            base.Awake();
            if (camera == null) camera = GetComponent<Camera>();
            if (shaker == null) shaker = (camera != null ? camera.gameObject : gameObject).AddComponent<CameraShaker>();
        }
    }
}
