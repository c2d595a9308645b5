/*
 * Debug tool that lists the current companions by display name, calls Reactivate on the one
 * picked, and then redraws the companion view from that same list.
 */
using BeastBreaker.Data;
using System.Linq;
using BeastBreaker.AssetManagement;
using BeastBreaker.Expedition;
using UnityAsync;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.DebugTools.Tools
{
    public class ReactivateCompanion : DebugTool
    {
        public override string name => "Reactivate Companion";
        public override bool isToggle => false;

        public ReactivateCompanion(DebugToolViewController viewController) : base(viewController) {  }

        public override void Execute()
        {
            CompanionViewController controller = RegionViewController.I.companions;
            // The popup index maps straight back into controller.companions, so the choices keep
            // that list's order.
            string[] choices = controller.companions.Select(x => x.displayName).ToArray();

            viewController.ShowChoicePopup(choices).Then((choice) => {
                controller.companions[choice].Reactivate();
                controller.view.ShowCompanions(controller.companions);
            });
        }
    }
}
