/*
 * Lets Echo walk up to a path-blocking object, reveal every cell that Tower.GetVisibleCells
 * returns for that spot, and walk back. The revealed set is tied to coords, so OnAvatarLeaveCell
 * can recompute it and hide the same cells later.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using BeastBreaker.Expedition;
using static BeastBreaker.Expedition.TrackingCharacter;
using BeastBreaker.RegionObjects;

namespace BeastBreaker.Companions
{
    //Can Reveal all cells around a tower
    public class Echo : Companion
    {
        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);
            // The filter lets the path pass only through objects that don't block, except the
            // target's own object, so the route can end on the blocking object that was clicked.
            var path = GetPathTo(region, targetCoords, (RegionObject obj) =>
                obj.coords == targetCoords || obj.blocksPath == false);

            // Any blocking object qualifies here, not only a tower. An empty cell, a non-blocking
            // object or an unreachable target shows the error.
            if (cell.regionObject != null && cell.regionObject.blocksPath && path != null)
            {
                await TravelTo(path, true);
                await character.PlayUseAbility();

                List<RegionCell> visibleCells = Tower.GetVisibleCells(region, targetCoords, true);
                foreach (var visibleCell in visibleCells)
                {
                    await visibleCell.SetVisible(true);
                }
                path.Reverse();
                await TravelTo(path);
                // The walk back set coords to the party's cell; OnAvatarLeaveCell hides around coords.
                coords = targetCoords;

                Deselect(true);
            }
            else
            {
                ShowError(errorString);
            }
        }

        public override async Task OnAvatarLeaveCell(Region region)
        {
            List<RegionCell> visibleCells = Tower.GetVisibleCells(region, coords, true);
            foreach (var visibleCell in visibleCells)
            {
                await visibleCell.SetVisible(false);
            }
        }
    }
}
