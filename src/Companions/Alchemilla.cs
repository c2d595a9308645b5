using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using System.Threading.Tasks;
using UnityEngine;
using static BeastBreaker.Expedition.TrackingCharacter;

namespace BeastBreaker.Companions
{
    //Can reveal where beasts have walked past
    public class Alchemilla : Companion
    {
        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);
            var path = GetPathTo(region, targetCoords);

            // The check uses the last seen object, so tracks the player remembers can be targeted
            // even after the cell went dark.
            if (cell.lastVisibleObj != null && path != null && cell.lastVisibleObj.type == RegionObjectType.Tracks)
            {
                await TravelTo(path, true);

                // The cell is made visible before checking, so the tracks must still be there now.
                await cell.SetVisible(true);
                if (cell.regionObject != null && cell.regionObject.type == RegionObjectType.Tracks)
                {
                    await character.PlayUseAbility();
                    // Once every trait is known the deck is empty and PerformRecon must not draw.
                    if (RegionViewController.I.revealDeck.count > 0) await RegionViewController.I.PerformRecon(targetCoords);
                }
                else
                {
                    // Stale tracks still cost the trip and end the turn.
                    RegionViewController.I.Stamp("Nothing here!", targetCoords, RegionViewController.I.companionAbilityColor);
                }
                path.Reverse();
                await TravelTo(path);
                // The walk back set coords to the party's cell; OnAvatarLeaveCell hides around coords.
                coords = targetCoords;

                await Deselect(true);
            }
            else
            {
                ShowError(errorString);
            }
        }

        /// <summary>
        /// Hides only the single cell revealed at this companion's coords.
        /// </summary>
        public override async Task OnAvatarLeaveCell(Region region)
        {
            await region.GetCell(coords).SetVisible(false);
        }
    }
}
