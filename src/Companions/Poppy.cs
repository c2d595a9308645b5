/*
 * Sends Poppy to an open cell, removes every Material object on it and on its neighbors, adds
 * their summed value to the region's materials, then walks back.
 */
using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using static BeastBreaker.Expedition.TrackingCharacter;

namespace BeastBreaker.Companions
{
    public class Poppy : Companion
    {
        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);
            var path = GetPathTo(region, targetCoords);

            // A blocking target or a missing path ends the method silently, with no travel and no
            // Deselect.
            if (cell.regionObject == null || cell.regionObject.blocksPath == false)
            {
                if (path != null)
                {
                    await TravelTo(path, true);
                    await character.PlayUseAbility();

                    List<RegionCell> cellsToGather = new List<RegionCell>();
                    cellsToGather.Add(cell);
                    cellsToGather.AddRange(cell.neighbors);

                    // Sums materialValue over the gathered cells. For example, neighbors holding
                    // materials worth 1 and 3 give 4, and the stamp reads +4 materials!. Cells
                    // with other objects or no object add nothing.
                    int countMaterials = 0;
                    foreach (var cellToGather in cellsToGather)
                    {
                        if (cellToGather.regionObject == null)
                            continue;

                        // Material object
                        if (cellToGather.regionObject is RegionObjects.Material material)
                        {
                            countMaterials += material.materialValue;
                            await region.DestroyObject(cellToGather.regionObject);
                        }
                    }

                    // The stamp and Gain still run when nothing was found, which shows +0
                    // materials!.
                    RegionViewController.I.Stamp($"+{countMaterials} materials!", targetCoords, RegionViewController.I.companionAbilityColor);
                    await region.stats.materials.Gain(countMaterials);
                    
                    path.Reverse();
                    await TravelTo(path);
                    await Deselect(true);
                }
            }
        }
    }
}
