// Stand-in for the Unity engine: cameras, canvases, renderers and render assets (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Orthographic only. Screen space: (0,0) bottom left to (Screen.width, Screen.height).</summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        float? _aspect;

        /// <summary>The first enabled scene camera tagged "MainCamera", else the first enabled one created.</summary>
        public static Camera main
        {
            // Falls back to the first enabled camera when none is tagged MainCamera; Unity returns
            // null in that case.
            get
            {
                Camera first = null;
                foreach (var c in all)
                {
                    if (!c.isActiveAndEnabled || c.gameObject.isAsset) continue;
                    if (c.tag == "MainCamera") return c;
                    first ??= c;
                }
                return first;
            }
        }

        /// <summary>Stored only: projection is always orthographic.</summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5;
        public float aspect { get => _aspect ?? (float)Screen.width / Screen.height; set => _aspect = value; }
        public float nearClipPlane { get; set; } = 0.3f;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float dx = (position.x / Screen.width * 2 - 1) * orthographicSize * aspect;
            float dy = (position.y / Screen.height * 2 - 1) * orthographicSize;
            var t = transform;
            return new Ray(t.position + t.right * dx + t.up * dy + t.forward * nearClipPlane, t.forward);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (orthographicSize * aspect) + 1) / 2 * Screen.width,
                (local.y / orthographicSize + 1) / 2 * Screen.height, local.z);
        }

        internal override void OnAttached() => all.Add(this);
        internal override void OnDetached() => all.Remove(this);
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
    }

    public class Renderer : Component
    {
        Material _material;
        public bool enabled { get; set; } = true;
        /// <summary>A blank material is made on first use when none was assigned.</summary>
        public Material material { get => _material ??= new Material(); set => _material = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>Blank art: only its name.</summary>
    public class Sprite : Object { }

    public class Material : Object
    {
        /// <summary>
        /// Stores nothing; Unity keeps the texture on the material under that property name.
        /// </summary>
        public void SetTexture(string name, Texture value) { }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth and format are dropped here; Unity keeps them on the texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public void Release() { }
    }
}
