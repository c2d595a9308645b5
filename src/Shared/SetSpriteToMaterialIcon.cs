/*
 * Once the region view controller starts, sets the sprite to the current biome's materials icon.
 * Awake subscribes to the start event, and the handler unsubscribes itself before it asks the
 * asset manager to load the icon.
 */
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using BeastBreaker.Expedition;
using UnityEngine;
using Galnefen.Attributes;

namespace Shared
{
    public class SetSpriteToMaterialIcon : MonoBehaviour
    {
        [SerializeField] [Cached] private SpriteRenderer spriteRenderer;

        private void Awake()
        {
            RegionViewController.I.onStarted += OnStarted;
        }

        private async Task OnStarted()
        {
            // Removing the handler first means the icon is loaded for only one start event.
            RegionViewController.I.onStarted -= OnStarted;
            // The sprite is set in the load callback, not when OnStarted returns; the method
            // awaits nothing.
            AssetManager.I.Load(RegionViewController.I.expeditionData.biome.trackingData.materialsIcon, (Sprite asset) =>
                {
                    spriteRenderer.sprite = asset;
                }, AssetGroup.Expedition,
                $"{RegionViewController.I.expeditionData.biome.name} biome material icon for Poppy chibi"
            );
        }
    }
}
