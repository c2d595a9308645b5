/*
 * Debug tool that makes every cell of the current region visible, awaiting each cell before
 * starting the next, so the reveal runs one cell at a time.
 */
using BeastBreaker.Expedition;

namespace BeastBreaker.DebugTools.Tools
{
    public class RevealMap : DebugTool
    {
        public override string name => "Reveal Map";
        public override bool isToggle => false;

        public RevealMap(DebugToolViewController viewController) : base(viewController) {  }

        public override async void Execute()
        {
            foreach (RegionCell cell in RegionViewController.I.region.allCells)
            {
                await cell.SetVisible(true);
            }
        }
    }
}
