/*
 * Sends Jonquil to an open cell, reveals that cell and its neighbors, then brings the companion
 * back. The same neighborhood is hidden again in OnAvatarLeaveCell.
 */
using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using static BeastBreaker.Expedition.TrackingCharacter;

namespace BeastBreaker.Companions
{
    //Can reveal the chosen cell and the cells around it
    public class Jonquil : Companion
    {
        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);
            var path = GetPathTo(region, targetCoords);

            // Only an empty cell, or one whose object doesn't block the path, is accepted.
            // Otherwise, or when no path exists, the method returns with no message and without
            // calling Deselect.
            if (cell.regionObject == null || cell.regionObject.blocksPath == false)
            {
                if (path != null)
                {
                    await TravelTo(path, true);
                    await character.PlayUseAbility();

                    List<RegionCell> cellsToReveal = new List<RegionCell>();
                    cellsToReveal.Add(cell);
                    cellsToReveal.AddRange(cell.neighbors);

                    foreach (var cellToReveal in cellsToReveal)
                    {
                        await cellToReveal.SetVisible(true);
                    }
                    // Waits for the UseAbility animation to end, so the walk back starts only
                    // after it finishes.
                    await character.WaitForAnimation(UseAbility, false);

                    path.Reverse();
                    await TravelTo(path);
                    // The walk back set coords to the party's cell; OnAvatarLeaveCell hides around coords.
                    coords = targetCoords;
                    Deselect(true);
                }
            }
        }

        public override async Task OnAvatarLeaveCell(Region region)
        {
            // Rebuilds the set from coords, which the click handler left at the target, so it
            // matches the cells that were revealed there.
            RegionCell cell = region.GetCell(coords);
            List<RegionCell> cellsToReveal = new List<RegionCell>();
            cellsToReveal.Add(cell);
            cellsToReveal.AddRange(cell.neighbors);

            foreach (var cellToReveal in cellsToReveal)
            {
                await cellToReveal.SetVisible(false);
            }
        }
    }
}
