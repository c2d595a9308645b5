/*
 * A region object tied by index to one entry of the region's beast buffs. Init stores the index
 * and shows that buff type's sprite on the indicator. Entering or seeing the pool marks the buff
 * discovered and fires onUpdateBuff. Destruction by a companion removes the pool, marks the buff
 * destroyed, notifies again, and may spawn a pit at the same coordinates.
 */
using System.Threading.Tasks;
using BeastBreaker.Expedition;
using UnityEngine;

namespace BeastBreaker.RegionObjects
{
    public class CorruptionPool : RegionObject
    {
        public SpriteRenderer indicatorSpriteRenderer;
        public int crystalIndex { get; set; }
        public bool canSpawnCaveEntrance;

        /// <summary>
        /// crystalIndex must be a valid index into stats.beastBuffs, because both Init and every
        /// handler index that list with it.
        /// </summary>
        public void Init(int crystalIndex)
        {
            this.crystalIndex = crystalIndex;
            indicatorSpriteRenderer.sprite = RegionViewController.I.GetBeastBuffSprite(RegionViewController.I.stats.beastBuffs[crystalIndex].type);
        }

        public override async Task OnAvatarEnter(Region region)
        {
            await base.OnAvatarEnter(region);

            RegionStats.BeastBuff buff = region.stats.beastBuffs[crystalIndex];
            // The flag check keeps later entries and sightings from notifying again.
            if (!buff.wasDiscovered)
            {
                buff.wasDiscovered = true;
                region.stats.onUpdateBuff?.Invoke(buff);
            }
        }


        
        public override async Task OnBecomeVisible(Region region)
        {
            // Becoming visible runs the full OnAvatarEnter, base handling included, so a pool seen
            // from a distance counts as discovered.
            await OnAvatarEnter(region);
        }
        
        public async Task OnDestroyedByCompanion(Region region)
        {
            await region.DestroyObject(this);
            RegionStats.BeastBuff buff = region.stats.beastBuffs[crystalIndex];
            buff.wasDestroyed = true;
            region.stats.onUpdateBuff?.Invoke(buff);

            // The pit only appears when canSpawnCaveEntrance is set and the biome's prefab table
            // has a Pit entry; without that entry an error is logged and nothing spawns.
            if (canSpawnCaveEntrance)
            {
                if (RegionViewController.I.objectPrefabs.TryGetValue(RegionObjectType.Pit, out RegionObject pitPrefab))
                {
                    region.SpawnObject(pitPrefab, coords);
                }
                else
                {
                    Debug.LogError("Cannot spawn pit! Biome does not have a prefab of type Pit");
                }
            }
        }
    }
}
