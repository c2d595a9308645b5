using BeastBreaker.Data;
using Galnefen.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BeastBreaker.Beasts
{
    /// <summary>
    /// Shows a beast element: its icon and, when there is a label, its name.
    /// </summary>
    public class BeastElementView : MonoBehaviour
    {
        public Image icon;
        public TextView label;

        public BeastElement element { get; private set; }

        public void SetElement(BeastElement element)
        {
            this.element = element;
            if (icon != null) icon.sprite = element != null ? element.icon : null;
            if (label != null) label.SetString(element != null ? element.displayName : null);
        }
    }
}
