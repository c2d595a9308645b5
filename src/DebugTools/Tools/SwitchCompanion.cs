using BeastBreaker.Data;
using System.Collections.Generic;
using System.Linq;
using BeastBreaker.AssetManagement;
using BeastBreaker.Expedition;
using UnityEngine;
using UnityAsync;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.DebugTools.Tools
{
    /// <summary>
    /// Replaces one chosen companion slot with any CompanionData asset, in two popups.
    /// </summary>
    public class SwitchCompanion : DebugTool
    {
        public override string name => "Switch Companion";
        public override bool isToggle => false;

        public SwitchCompanion(DebugToolViewController viewController) : base(viewController) { }

        public override void Execute()
        {
            string[] choices = RegionViewController.I.chosenCompanions.Select(x => x.displayName).ToArray();
            viewController.ShowChoicePopup(choices).Then(OnCompanionChosen);
        }

        /// <summary>
        /// choice is the slot index in chosenCompanions; a second popup lists every asset labelled
        /// "CompanionData".
        /// </summary>
        private async void OnCompanionChosen(int choice)
        {
            var request = Addressables.LoadAssetsAsync<CompanionData>("CompanionData", null);
            IList<CompanionData> companions = await request.Task;
            string[] choices = companions.Select(x => x.displayName).ToArray();

            viewController.ShowChoicePopup(choices).Then(async (newChoice) =>
            {
                // The prefab is loaded into the Region asset group, so it belongs to this region's
                // loaded assets.
                GameObject companionPrefab = await AssetManager.I.Load<GameObject>(companions[newChoice].trackingPrefab, AssetGroup.Region, $"tracking prefab for companion \"{companions[newChoice].name}\"");
                RegionViewController.I.chosenCompanions[choice] = companionPrefab.GetComponent<Companion>();
                // The whole list is pushed again so the companion view rebuilds with the new slot.
                RegionViewController.I.companions.SetCompanions(RegionViewController.I.chosenCompanions);
            });
        }
    }
}
