/*
 * Shows an expedition's next tracking clue as a timed popup. It loads the clue icon
 * asynchronously, fills in the name and description, fades the canvas group in, holds it, then
 * fades it out. isVisible stays true from the text update until the fade-out ends.
 */
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using DG.Tweening;
using UnityAsync;
using Galnefen.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BeastBreaker.Expedition
{
    public class TrackingCluePopupView : MonoBehaviour
    {
        [SerializeField] private Image             sprite;
        [SerializeField] private TextView          nameLabel;
        [SerializeField] private TextView          descriptionLabel;
        [SerializeField] private CanvasGroup       canvasGroup;
        [SerializeField] private float             displayDuration = 2f;
        [SerializeField] private float             fadeDuration    = .1f;
        
        public bool isVisible { get; private set; }

        private void Awake()
        {
            // Starts fully transparent so nothing shows until Show fades it in.
            canvasGroup.alpha = 0f;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it and should poll isVisible to know
        /// when the popup has finished.
        /// </summary>
        public async void Show(ExpeditionData expeditionData)
        {
            sprite.sprite = await AssetManager.I.Load<Sprite>(expeditionData.nextClueIcon, AssetGroup.FluxLobby, "clue icon for popup");
            
            nameLabel.SetArguments(expeditionData.quest.clues.name);
            descriptionLabel.SetString(expeditionData.quest.clues.description);
            isVisible = true;
            
            // With the default values, the whole sequence takes 0.1 + 2 + 0.1 = 2.2 seconds after
            // the icon loads.
            await new WaitForTween(canvasGroup.DOFade(1f, fadeDuration));
            await Await.Seconds(displayDuration);
            await new WaitForTween(canvasGroup.DOFade(0f, fadeDuration));
            isVisible = false;
        }
    }
}
