/*
 * A region object that extends sight while occupied. Entering plays the climb sound, sets the
 * ambience IsTower parameter to 1, and makes visible the cells returned by GetVisibleCells, one
 * awaited cell at a time. Exiting does nothing unless the tower is occupied; otherwise it resets
 * the parameter and hides the set recomputed from the current map. GetVisibleCells casts straight
 * rays from the given coordinates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BeastBreaker.Expedition;
using UnityEngine;

namespace BeastBreaker.RegionObjects
{
    public class Tower : RegionObject
    {
        [SerializeField] [FMODUnity.EventRef] private string climbSound;
        
        public override async Task OnAvatarEnter(Region region)
        {
            await base.OnAvatarEnter(region);

            SoundController.I.PlayOneShot(climbSound);
            SoundController.I.SetAmbienceParameter(RegionViewController.I.expeditionData.biome.ambienceTrack, Data.AmbienceParameter.IsTower, 1);
            
            foreach (RegionCell cell in GetVisibleCells(region, coords, false))
            {
                await cell.SetVisible(true);
            }
        }

        public override async Task OnAvatarExit(Region region)
        {
            // Destruction also calls this; a tower nobody stood on revealed nothing to hide.
            if (!isOccupied) return;
            await base.OnAvatarExit(region);
            
            SoundController.I.SetAmbienceParameter(RegionViewController.I.expeditionData.biome.ambienceTrack, Data.AmbienceParameter.IsTower, 0);
            
            foreach (RegionCell cell in GetVisibleCells(region, coords, false))
            {
                await cell.SetVisible(false);
            }
        }

        /// <summary>
        /// Walks each direction in Region.neighborDirs until GetCell returns null or a cell holds a
        /// sight-blocking object. The blocking cell itself is included, and with
        /// includeFirstNeighbor false the adjacent cell is skipped. Example: a ray with cells at
        /// steps 1, 2 and 3 and a blocker at step 2 yields only step 2. If the adjacent cell
        /// blocks, that ray yields nothing.
        /// </summary>
        public static List<RegionCell> GetVisibleCells(Region region, Vector3Int coords, bool includeFirstNeighbor)
        {
            List<RegionCell> cells = new List<RegionCell>();

            foreach (Vector3Int inc in Region.neighborDirs)
            {
                bool isFirstNeighbor = true;
                Vector3Int testCoords = coords + inc;
                RegionCell neighbor = region.GetCell(testCoords);

                while (neighbor != null)
                {
                    if (!isFirstNeighbor || includeFirstNeighbor)
                        cells.Add(neighbor);

                    // The check comes after the add, so the blocker is revealed but nothing behind
                    // it is.
                    if (neighbor.regionObject != null && neighbor.regionObject.blocksSight)
                        break;

                    testCoords += inc;
                    neighbor = region.GetCell(testCoords);
                    isFirstNeighbor = false;
                }
            }

            return cells;
        }

    }
}
