/*
 * Destroys a corruption pool from where Tempest stands, with no travel. The click is checked
 * against the object last seen on the cell; the cell is then revealed, and the pool is destroyed
 * only if it is still there. Destroying it marks the matching beast buff as discovered and plays
 * the explosion and camera shake.
 */
using System.Threading.Tasks;
using UnityEngine;
using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using static BeastBreaker.Expedition.TrackingCharacter;

namespace BeastBreaker.Companions
{
    //Can destroy a corruption pool (Companion that attacks)
    public class Tempest : Companion
    {
        public ParticleSystem explosion;
        public ShakeDefinition shake;

        protected override void Awake()
        {
            base.Awake();

            // Turns off playOnAwake and clears any emitted particles, so the explosion shows only
            // when Play is called after a click.
            var main = explosion.main;
            main.playOnAwake = false;
            explosion.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);
            if (cell.lastVisibleObj != null && cell.lastVisibleObj.type == RegionObjectType.CorruptionPool)
            {
                // Coords is set to the target before the cell is revealed, so OnAvatarLeaveCell
                // hides this same cell.
                coords = targetCoords;
                await cell.SetVisible(true);
                // The pool seen earlier may be gone once the cell is revealed, and in that case
                // the method stamps Too late! instead.
                if (cell.regionObject != null && cell.regionObject.type == RegionObjectType.CorruptionPool)
                {
                    Vector3 targetPos = RegionViewController.I.view.GetViewForCell(cell).transform.position;
                    character.SetFacing(targetPos.x > character.transform.position.x);
                    await character.PlayUseAbility();

                    explosion.transform.position = targetPos;
                    explosion.Play(true);

                    WorldCamera.I.shaker.Shake(shake, 1f);

                    CorruptionPool pool = cell.regionObject as CorruptionPool;

                    // Unlock future information
                    region.stats.beastBuffs[pool.crystalIndex].wasDiscovered = true;
                    // The buff is flagged and its update event is raised before the pool's own
                    // destroy routine runs.
                    region.stats.onUpdateBuff?.Invoke(region.stats.beastBuffs[pool.crystalIndex]);

                    await pool.OnDestroyedByCompanion(region);

                    RegionViewController.I.Stamp("Pool destroyed!", targetCoords, RegionViewController.I.companionAbilityColor);
                    await character.WaitForAnimation(UseAbility, false);
                }
                else
                {
                    RegionViewController.I.Stamp("Too late!", targetCoords, RegionViewController.I.companionAbilityColor);
                }
                Deselect(true);
            }
            else
            {
                ShowError(errorString);
            }
        }

        public override async Task OnAvatarLeaveCell(Region region)
        {
            region.GetCell(coords).SetVisible(false);
        }
    }
}
