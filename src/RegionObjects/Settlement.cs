/*
 * A region object that opens the recipes shop. Entering sets the biome ambience's IsShop parameter
 * to 1, and exiting sets it back to 0. Entering or re-clicking calls ShowBaseShop, which shows the
 * window, subscribes to onClosed, and waits until the handler sets didCloseShop. The caller's
 * await therefore ends only when the shop closes.
 */
using System.Threading.Tasks;
using BeastBreaker.Expedition;
using UnityAsync;

namespace BeastBreaker.RegionObjects
{
    public class Settlement : RegionObject
    {
        private bool didCloseShop;

        public override async Task OnAvatarEnter(Region region)
        {
            SoundController.I.SetAmbienceParameter(RegionViewController.I.expeditionData.biome.ambienceTrack, Data.AmbienceParameter.IsShop, 1);
            await base.OnAvatarEnter(region);

            await ShowBaseShop();
        }

        public override async Task OnAvatarExit(Region region)
        {
            SoundController.I.SetAmbienceParameter(RegionViewController.I.expeditionData.biome.ambienceTrack, Data.AmbienceParameter.IsShop, 0);
            await base.OnAvatarExit(region);
        }
        
        public override async Task OnReClicked(Region region)
        {
            await ShowBaseShop();
        }

        public async Task ShowBaseShop(bool everythingIsFree = false)
        {
            RegionViewController.I.recipesViewController.Show(true, everythingIsFree);
            RegionViewController.I.recipesViewController.onClosed += OnWindowClosed;
            // Reset after subscribing but before waiting, so a true value left from an earlier
            // visit cannot end this wait at once.
            didCloseShop = false;
            
            await Await.Until(this, x => x.didCloseShop);
        }

        private void OnWindowClosed()
        {
            // Unsubscribing on the first close keeps this handler from piling up across visits and
            // from reacting to later closes.
            RegionViewController.I.recipesViewController.onClosed -= OnWindowClosed;
            didCloseShop = true;
        }
    }
}
