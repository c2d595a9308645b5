// Stand-in for the game maker's framework (Galnefen): OpenCloseView, a view shown and hidden with
// a short transition (a few frames; a CanvasGroup on the view fades with it).
using System.Threading.Tasks;
using UnityEngine;

namespace Galnefen
{
    public class OpenCloseView : MonoBehaviour
    {
        private const int transitionFrames = 3;
        private int transition;

        public bool isOpen { get; private set; }

        /// <summary>Activates the view; finishes when the opening transition has played.</summary>
        public async Task Open()
        {
            if (isOpen && gameObject.activeSelf) return;
            int id = ++transition;
            isOpen = true;
            var canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup != null) canvasGroup.alpha = 0f;
            gameObject.SetActive(true);
            for (int frame = 1; frame <= transitionFrames; frame++)
            {
                await GalnefenLoop.Frames(1);
                if (this == null || id != transition) return;
                if (canvasGroup != null) canvasGroup.alpha = (float)frame / transitionFrames;
            }
        }

        /// <summary>Plays the closing transition, then deactivates the view.</summary>
        public async Task Close()
        {
            if (!isOpen && !gameObject.activeSelf) return;
            int id = ++transition;
            isOpen = false;
            var canvasGroup = GetComponent<CanvasGroup>();
            for (int frame = 1; frame <= transitionFrames; frame++)
            {
                await GalnefenLoop.Frames(1);
                if (this == null || id != transition) return;
                if (canvasGroup != null) canvasGroup.alpha = 1f - (float)frame / transitionFrames;
            }
            gameObject.SetActive(false);
        }

        protected virtual void OnEnable() { }

        protected virtual void OnDisable() { }
    }
}
