/*
 * Opens the lose view on Show and, when its confirm event fires, moves to the settlement scene
 * carrying the current expedition data. hasClickedReturnHome lets that transition start only once
 * per component instance.
 */
using BeastBreaker.Data;
using UnityEngine;

namespace BeastBreaker.Expedition
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TrackingLoseController : MonoBehaviour
    {
        public TrackingLoseView view;

        private bool hasClickedReturnHome;

        private void OnEnable()
        {
            view.onConfirm += OnReturnHomeClicked;
        }

        private void OnDisable()
        {
            view.onConfirm -= OnReturnHomeClicked;
        }

        public void Show()
        {
            view.Open();
        }

        private void OnReturnHomeClicked()
        {
            if (hasClickedReturnHome)
            {
                // only clicks once
                return;
            }

            hasClickedReturnHome = true;
            BBToolbox.I.sceneTransitioner.TransitionToScene(SceneID.SettlementMain, RegionViewController.I.expeditionData);
        }
    }
}
