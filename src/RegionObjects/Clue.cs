/*
 * A collectible region object that holds expedition data. SetData names it after the quest's clues
 * and loads the next clue icon into the region object's sprites. On avatar entry it pauses one
 * second, plays the collect sound, is removed from the region, and then awaits onCollected with
 * the stored expedition.
 */
using System;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using UnityAsync;
using UnityEngine;

namespace BeastBreaker.RegionObjects
{
    public class Clue : Expedition.RegionObject
    {
        [FMODUnity.EventRef]
        [Header("Clue")]
        public string collectSound;
        
        public AsyncCallback<ExpeditionData> onCollected =
            new AsyncCallback<ExpeditionData>();

        private ExpeditionData expedition;

        public void SetData(ExpeditionData expeditionData)
        {
            displayName = expeditionData.quest.clues.name;
            expedition = expeditionData;
            AssetManager.I.Load<Sprite>(expeditionData.nextClueIcon, asset =>
            {
                visibleSprite.sprite = asset;
                // The same icon goes into both the visible and the fog renderer, so the clue shows
                // one image in either state.
                fogSprite.sprite = asset;
            }, AssetGroup.Shared, "expedition clue icon");
        }
        
        public override async Task OnAvatarEnter(Expedition.Region region)
        {
            await base.OnAvatarEnter(region);
            
            await Await.Seconds(1);
            
            SoundController.I.PlayOneShot(collectSound);
            // Removal finishes before onCollected runs, so listeners never see the clue still in
            // the region.
            await region.DestroyObject(this);
            
            if (onCollected != null)
                await onCollected.Invoke(expedition);
        }
    }
}
