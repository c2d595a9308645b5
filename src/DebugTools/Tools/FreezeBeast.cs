/*
 * Debug tool that asks for Freeze or Unfreeze in a choice popup, writes the answer into the
 * beast's isFrozen flag on the region view controller singleton, and logs the change.
 */
using BeastBreaker.Expedition;
using UnityEngine;

namespace BeastBreaker.DebugTools.Tools
{
    public class FreezeBeast : DebugTool
    {
        public override string name => "Freeze Beast";
        public override bool isToggle => false;

        public FreezeBeast(DebugToolViewController viewController) : base(viewController) { }

        public override void Execute()
        {
            string[] choices = {
                "Freeze",
                "Unfreeze"
            };

            viewController.ShowChoicePopup(choices).Then(async (choice) => {
                // Index 0 is Freeze; any other index, not just 1, takes the unfreeze branch.
                if (choice == 0)
                {
                    RegionViewController.I.beast.isFrozen = true;
                    Debug.Log("<color=yellow>Beast frozen!</color>");
                }
                else
                {
                    RegionViewController.I.beast.isFrozen = false;
                    Debug.Log("<color=yellow>Beast unfrozen!</color>");
                }
            });
        }
    }
}
