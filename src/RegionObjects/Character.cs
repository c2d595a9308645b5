/*
 * A collectible region object that carries companion data and a dialogue reference. SetData copies
 * the display name, stores both values, and asynchronously instantiates the companion's tracking
 * chibi prefab. When the avatar enters, it waits one second, plays the collect sound, removes
 * itself from the region, and then awaits onCollected with the stored data.
 */
using System;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using UnityAsync;
using UnityEngine;

namespace BeastBreaker.RegionObjects
{
    public class Character : Expedition.RegionObject
    {
        [FMODUnity.EventRef]
        [Header("Character")]
        public string collectSound;

        public AsyncCallback<CompanionData, AssetReferenceDialogueData> onCollected =
            new AsyncCallback<CompanionData, AssetReferenceDialogueData>();

        private CompanionData companion;
        private AssetReferenceDialogueData dialogue;

        public void SetData(CompanionData companionData, AssetReferenceDialogueData dialogueData)
        {
            displayName = companionData.displayName;
            companion = companionData;
            dialogue = dialogueData;
            AssetManager.I.Instantiate<Expedition.TrackingCharacter>(companionData.trackingChibiPrefab, obj =>
            {
                // Passing false keeps the chibi's local transform, so it is placed relative to
                // this character rather than keeping its world position.
                obj.transform.SetParent(transform, false);
            });
        }

        public override async Task OnAvatarEnter(Expedition.Region region)
        {
            await base.OnAvatarEnter(region);

            await Await.Seconds(1);

            SoundController.I.PlayOneShot(collectSound);
            // Removal is awaited before the callback, so listeners run after the character is gone
            // from the region.
            await region.DestroyObject(this);

            if (onCollected != null)
                await onCollected.Invoke(companion, dialogue);
        }
    }
}
