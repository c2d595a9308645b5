/*
 * A collectible that, on avatar entry, plays its sound, stamps a gain label at its cell, removes
 * itself, and then awaits adding materialValue to the region's materials.
 */
using System.Threading.Tasks;
using BeastBreaker.Expedition;
using UnityEngine;

namespace BeastBreaker.RegionObjects
{
    public class Material : RegionObject
    {
        [Header("Material")]
        public int materialValue;

        [FMODUnity.EventRef] public string collectSound;

        public override async Task OnAvatarEnter(Region region)
        {
            await base.OnAvatarEnter(region);
            
            SoundController.I.PlayOneShot(collectSound);
            // For example, a materialValue of 5 stamps "+5 materials!" in gainedMaterialsColor.
            RegionViewController.I.Stamp($"+{materialValue} materials!", coords, RegionViewController.I.gainedMaterialsColor);

            await region.DestroyObject(this);
            await region.stats.materials.Gain(materialValue);
        }
    }
}
