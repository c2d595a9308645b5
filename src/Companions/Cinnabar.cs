/*
 * Marks a visible beast as always visible and attaches the sonar object to it, with no travel and
 * no path check.
 */
using UnityEngine;
using System.Threading.Tasks;
using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using static BeastBreaker.Expedition.TrackingCharacter;

namespace BeastBreaker.Companions
{
    //Can make the beast always visible
    public class Cinnabar : Companion
    {
        public GameObject sonar;

        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);

            if (cell.isVisible && cell.regionObject != null && cell.regionObject.type == RegionObjectType.Beast)
            {
                Beast beast = cell.regionObject as Beast;
                beast.alwaysVisible = true;
                sonar.SetActive(true);
                // Passing false keeps the sonar's local offset, so it sits on the beast and moves
                // with it from then on.
                sonar.transform.SetParent(beast.transform, false);

                Deselect(true);
            }
        }
    }
}
