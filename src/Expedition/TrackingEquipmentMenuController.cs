/*
 * Runs the equipment menu as one awaitable step: Resolve opens and focuses the view, waits until
 * the view reports continue, then closes it. While the menu is open, an inspect request from the
 * view drops the menu's focus, shows an inspector on the UI camera, and restores focus once the
 * inspector resolves.
 */
using System.Threading.Tasks;
using BeastBreaker.Data.Equipment;
using BeastBreaker.UI;
using UnityEngine;
using UnityAsync;

namespace BeastBreaker.Expedition
{
    public class TrackingEquipmentMenuController : MonoBehaviour
    {
        public TrackingEquipmentMenuView view;
        public InspectEquipmentController inspectPrefab;
        public Camera uiCamera;

        private bool didContinue;

        private void OnEnable()
        {
            view.onContinue += OnContinue;
            view.onInspect += OnInspect;
        }

        private void OnDisable()
        {
            view.onContinue -= OnContinue;
            view.onInspect -= OnInspect;
        }

        public async Task Resolve()
        {
            // Reset on each run so a continue from an earlier session does not end this one at
            // once.
            didContinue = false;
            var openTask = view.Open();
            view.LoadEquipment();
            await view.Focus();

            // The open task, started before loading and focus, is awaited only after focus is set,
            // so the two overlap.
            await openTask;

            await Await.Until(() => didContinue);

            await view.Close();
            view.LoseFocus();
        }

        private void OnContinue()
        {
            didContinue = true;
        }

        private async void OnInspect(Equipment equipment)
        {
            view.LoseFocus();
            var upgraded = GlobalGameData.I.avatarData.equipment.IsEquipmentUpgraded(equipment);
            var inspector = Instantiate(inspectPrefab);
            inspector.OverrideCamera(uiCamera);
            await inspector.Resolve(equipment, upgraded);
            Destroy(inspector.gameObject);
            view.Focus();
        }
    }
}
