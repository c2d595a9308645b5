using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeastBreaker.Data;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Dialogue
{
    /// <summary>
    /// Matches dialogue scripts to game events. A script fires on its trigger unless it was
    /// completed or its character has no enabled access point; the matches go to the listeners
    /// of onScriptEventsTriggered, which are awaited.
    /// </summary>
    public class DialogueManager
    {
        public const string scriptLabel = "DialogueScript";

        public AsyncCallback<DialogueScriptMetadata[]> onScriptEventsTriggered = new AsyncCallback<DialogueScriptMetadata[]>();

        /// <summary>
        /// Every script asset labelled "DialogueScript", loaded on the first Trigger unless set
        /// before.
        /// </summary>
        public List<DialogueScriptMetadata> scripts;

        private readonly HashSet<string> completedEvents = new HashSet<string>();
        private readonly HashSet<CompanionId> accessPoints = new HashSet<CompanionId>();
        private Task loadingScripts;

        public void CompleteEvent(string id)
        {
            completedEvents.Add(id);
        }

        public void DisableAllAccessPoints()
        {
            accessPoints.Clear();
        }

        public void EnableAccessPoint(CompanionId character)
        {
            accessPoints.Add(character);
        }

        public async Task Trigger(DialogueScriptTrigger trigger)
        {
            if (scripts == null) await (loadingScripts ??= LoadScripts());
            var triggered = scripts.Where(script => script.trigger == trigger && !completedEvents.Contains(script.id)
                && (script.character == CompanionId.None || accessPoints.Contains(script.character))).ToArray();
            if (triggered.Length > 0)
            {
                await onScriptEventsTriggered.Invoke(triggered);
            }
        }

        private async Task LoadScripts()
        {
            scripts = new List<DialogueScriptMetadata>(await Addressables.LoadAssetsAsync<DialogueScriptMetadata>(scriptLabel, null).Task);
        }
    }
}
