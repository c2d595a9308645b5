/*
 * Debug tool that replaces one chosen companion with a newly instantiated one. Execute asks which
 * chosen companion to replace, and OnCompanionChosen loads every CompanionData asset under the
 * "CompanionData" key and asks which one to bring in. It instantiates that asset's tracking prefab
 * and waits for its character, then deselects the old companion if its prompt is open. The old
 * character is swapped out of the party, the party is re-formed, and the old objects are
 * destroyed. Finally the chosen list and the companion controller are updated.
 */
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

        private async void OnCompanionChosen(int choice)
        {
            var request = Addressables.LoadAssetsAsync<CompanionData>("CompanionData", null);
            // The load handle stays held until the new companion has been instantiated from one of
            // the loaded assets, and is released right after.
            IList<CompanionData> companions = await request.Task;
            string[] choices = companions.Select(x => x.displayName).ToArray();

            viewController.ShowChoicePopup(choices).Then(async (newChoice) =>
            {
                Companion companion = await AssetManager.I.Instantiate<Companion>(companions[newChoice].trackingPrefab, AssetGroup.Region, $"tracking prefab for companion \"{companions[newChoice].name}\"");
                Addressables.Release(request);
                // The party swap below needs companion.character, so this polls until it is
                // assigned.
                await Await.Until(() => companion.character != null);
                // choice is the slot picked in the first popup; the list is read only now, after
                // the awaits.
                Companion old = RegionViewController.I.chosenCompanions[choice];
                // A companion with its prompt open is deselected as the prompt's cancel does, so its
                // click handler leaves the map before it leaves the party.
                if (RegionViewController.I.companions.selectedCompanion == old && RegionViewController.I.onClickCoords != null)
                {
                    await old.Deselect(false);
                }
                // Removing the old character before adding the new one keeps the party at its
                // size, then ReformateParty runs on the final roster.
                RegionViewController.I.party.RemoveCharacter(old.character);
                RegionViewController.I.party.AddCharacter(companion.character);
                RegionViewController.I.ReformateParty();
                // The character and the companion are destroyed as separate objects.
                Object.Destroy(old.character.gameObject);
                Object.Destroy(old.gameObject);
                // Writing into the same slot keeps the companion order, and SetCompanions then
                // refreshes the controller from the updated list.
                RegionViewController.I.chosenCompanions[choice] = companion;
                RegionViewController.I.companions.SetCompanions(RegionViewController.I.chosenCompanions);
            });
        }
    }
}
