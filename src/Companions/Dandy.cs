/*
 * Opens a settlement's base shop from wherever Dandy stands. A settlement at another cell is
 * reached by the retinue view walking between the two cells, while one at Dandy's own cell opens
 * the shop at once. Any other click shows the error string.
 */
using UnityEngine;
using System.Threading.Tasks;
using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using Expedition;

namespace BeastBreaker.Companions
{
    //Can take the player to a settlement's shop
    public class Dandy : Companion
    {
        public DandyRetinueView retinue;
        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);

            if (cell.regionObject != null && cell.regionObject is Settlement settlement)
            {
                RegionCell settlementCell = cell;
                RegionCell dandyCell = region.GetCell(coords);
                await character.PlayUseAbility();

                // Compares the clicked coords with Dandy's own cell, because only a distant
                // settlement needs the retinue trip.
                if (targetCoords != dandyCell.coords)
                {
                    Vector3 pos = RegionViewController.I.view.GetViewForCell(settlementCell).transform.position;
                    retinue.transform.position = pos;

                    await retinue.Show();
                    // The path runs from the settlement to Dandy, so the retinue starts at the
                    // settlement's view position set above. Reversing the path afterwards walks it
                    // back to the settlement.
                    var path = region.GetPath(settlementCell, dandyCell);
                    await retinue.MoveTo(path);

                    await settlement.ShowBaseShop(false);

                    path.Reverse();
                    await retinue.MoveTo(path);
                    retinue.Hide();
                }
                else
                {
                    await settlement.ShowBaseShop(false);
                }

                Deselect(true);
            }
            else
            {
                ShowError(errorString);
            }
        }
    }
}
