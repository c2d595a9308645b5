/*
 * Walks Umbra to a visible, reachable set of tracks, moves the beast onto that cell, shakes the
 * camera and walks back. Tracks that are hidden, unreachable or absent show the error string
 * instead.
 */
using UnityEngine;
using System.Threading.Tasks;
using BeastBreaker.Expedition;
using static BeastBreaker.Expedition.TrackingCharacter;

namespace BeastBreaker.Companions
{
    // Can move the beast to the location of a visible set of tracks on the Region.
    public class Umbra : Companion
    {
        public ShakeDefinition shake;

        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);
            var path = GetPathTo(region, targetCoords);

            // Unlike checks that read lastVisibleObj, this one needs the cell to be visible now
            // and reads its current object.
            if (cell.isVisible && cell.regionObject != null &&
                cell.regionObject.type == RegionObjectType.Tracks && path != null)
            {
                await TravelTo(path, true);

                await character.PlayUseAbility();

                // Move beast to cell coordinates
                cell.region.MoveObject(RegionViewController.I.beast, cell.coords);
                
                WorldCamera.I.shaker.Shake(shake, 1f);
                // The return walk starts only after the UseAbility animation ends.
                await character.WaitForAnimation(UseAbility, false);

                path.Reverse();
                await TravelTo(path);

                Deselect(true);
            }
            else
            {
                ShowError(errorString);
            }
        }
    }
}
