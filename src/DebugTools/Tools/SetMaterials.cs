/*
 * Debug tool that shows a value popup and passes the entered value to SetAmount on the region's
 * materials stat.
 */
using BeastBreaker.Expedition;

namespace BeastBreaker.DebugTools.Tools
{
    public class SetMaterials : DebugTool
    {
        public override string name => "Set Materials";
        public override bool isToggle => false;

        public SetMaterials(DebugToolViewController viewController) : base(viewController) {  }

        public override void Execute()
        {
            // The method group is bound when Execute runs, so the materials object in use at that
            // moment receives the value.
            viewController.ShowValuePopup().Then(RegionViewController.I.region.stats.materials.SetAmount);
        }
    }
}
