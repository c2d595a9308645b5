using Galnefen.Localization;
using UnityEngine;

namespace BeastBreaker.Resources
{
    /// <summary>
    /// Shows a resource and follows its changes; DisplayUnknown shows a placeholder instead. The
    /// shown text is kept in text and written to the label when there is one.
    /// </summary>
    public class ResourceView : MonoBehaviour
    {
        public TextView label;
        public string unknownText = "?";

        public string text { get; private set; }
        public Resource resource { get; private set; }

        public void SetResource(Resource resource)
        {
            Follow(resource);
            Refresh();
        }

        public void DisplayUnknown()
        {
            Follow(null);
            Show(unknownText);
        }

        private void Follow(Resource next)
        {
            if (resource != null) resource.onChanged -= Refresh;
            resource = next;
            if (resource != null) resource.onChanged += Refresh;
        }

        private void Refresh()
        {
            Show(resource?.ToString());
        }

        private void Show(string value)
        {
            text = value;
            if (label != null) label.SetString(value);
        }

        private void OnDestroy()
        {
            Follow(null);
        }
    }
}
