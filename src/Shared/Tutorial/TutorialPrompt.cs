using UnityEngine;

namespace BeastBreaker.Shared.Tutorial
{
    /// <summary>
    /// An on-screen hint of a tutorial, shown by activating its object.
    /// </summary>
    public class TutorialPrompt : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
