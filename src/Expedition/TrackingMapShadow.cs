/*
 * Draws a second camera's view onto a mesh. A screen-sized render texture is both the shadow
 * camera's target and the mesh material's _MainTex. When the region starts, the shadow camera
 * copies the main camera's orthographic size and the mesh is scaled to cover the view. A screen
 * size change replaces the texture and repeats the sizing.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class TrackingMapShadow : MonoBehaviour
    {
        [SerializeField] private Camera mainCamera;
        [SerializeField] private Camera shadowCamera;
        [SerializeField] private MeshRenderer meshRenderer;

        private RenderTexture renderTexture;

        private void Start()
        {
            AllocateRenderTexture();

            RegionViewController.I.onStarted += OnStarted;
            Galnefen.PlatformState.onChangeScreenSize += OnChangeScreenSize;
        }

        private void OnDestroy()
        {
            DeallocateRenderTexture();
            if (RegionViewController.I != null)
            {
                RegionViewController.I.onStarted -= OnStarted;
            }
            Galnefen.PlatformState.onChangeScreenSize -= OnChangeScreenSize;
        }

        private async Task OnStarted()
        {
            UpdateCameraSize();
        }

        private void AllocateRenderTexture()
        {
            // Width and height are read from the screen at call time, with 32 depth bits, so a
            // resize needs a new texture.
            renderTexture = new RenderTexture(Screen.width, Screen.height, 32, RenderTextureFormat.ARGB32);
            shadowCamera.targetTexture = renderTexture;
            meshRenderer.material.SetTexture("_MainTex", renderTexture);
        }

        private void DeallocateRenderTexture()
        {
            // Releases the GPU memory and destroys the texture; the shadow camera's target is then
            // cleared when the camera still exists.
            renderTexture.Release();
            Destroy(renderTexture);
            renderTexture = null;
            if (shadowCamera != null)
            {
                shadowCamera.targetTexture = null;
            }
        }

        private void UpdateCameraSize()
        {
            var orthoSize = mainCamera.orthographicSize;
            shadowCamera.orthographicSize = orthoSize;
            // Orthographic size 5 on a 1920x1080 screen gives aspect 1.777…, so the scale is x = 5
            // * 1.777… * 2 ≈ 17.78 and y = 10.
            var aspect = (float)Screen.width / Screen.height;
            transform.localScale = new Vector3(orthoSize * aspect * 2, orthoSize * 2, 1);
        }

        private void OnChangeScreenSize()
        {
            DeallocateRenderTexture();
            AllocateRenderTexture();
            UpdateCameraSize();
        }
    }
}
