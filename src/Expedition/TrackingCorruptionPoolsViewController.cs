/*
 * Spawns one pooled corruption pool view for each beast buff in the region's stats and binds each
 * view to that region and buff.
 */
using BeastBreaker.Data;
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class TrackingCorruptionPoolsViewController : MonoBehaviour
    {
        [SerializeField]
        private PrefabPool pool = default;
        
        public void SetRegion(Region region)
        {
            foreach (var beastBuff in region.stats.beastBuffs)
            {
                var view = pool.Spawn<TrackingCorruptionPoolView>();
                view.Init(region, beastBuff);
            }
        }
    }
}
