/*
 * Turns a RegionChoiceView into prompts that can be awaited. Each Resolve method clears the stored
 * decision, fills and opens the view, polls until the view reports a choice through onMakeChoice,
 * then closes the view and returns that choice. The view's event is hooked only while this
 * component is enabled, so a choice made while it is disabled is not recorded.
 */
using System.Threading.Tasks;

namespace BeastBreaker.Expedition
{
    public class RegionChoiceController : UnityEngine.MonoBehaviour
    {
        public RegionChoiceView view;
        private RegionChoice decision;

        private void OnEnable()
        {
            view.onMakeChoice += OnMakeChoice;
        }

        private void OnDisable()
        {
            view.onMakeChoice -= OnMakeChoice;
        }
        
        public async Task<RegionChoice> ResolveSneakChoice(bool initiatedByPlayer)
        {
            // Reset first so that a choice left over from an earlier prompt does not end this wait
            // at once.
            decision = RegionChoice.None;
            view.ShowSneakChoice(initiatedByPlayer);
            await view.Open();
            await UnityAsync.Await.Until(() => decision != RegionChoice.None);
            await view.Close();
            return decision;
        }
        
        public async Task<RegionChoice> ResolveAmbushChoice(bool initiatedByPlayer)
        {
            decision = RegionChoice.None;
            view.ShowAmbushChoice(initiatedByPlayer);
            await view.Open();
            await UnityAsync.Await.Until(() => decision != RegionChoice.None);
            await view.Close();
            return decision;
        }
        
        public async Task<RegionChoice> ResolveNotYet()
        {
            decision = RegionChoice.None;
            view.ShowNotYet();
            await view.Open();
            await UnityAsync.Await.Until(() => decision != RegionChoice.None);
            await view.Close();
            return decision;
        }

        private void OnMakeChoice(RegionChoice decision)
        {
            this.decision = decision;
        }
    }
}
