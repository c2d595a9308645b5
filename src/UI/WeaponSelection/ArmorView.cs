using BeastBreaker.Shared;
using Galnefen.Localization;
using UnityEngine;

namespace BeastBreaker.UI.WeaponSelection
{
    /// <summary>
    /// The worn armor set (on a ToggleButton, so it can be selected and inspected).
    /// </summary>
    public class ArmorView : MonoBehaviour
    {
        [SerializeField] private TextView label;

        public ArmorSetDataInstance armor;

        /// <summary>
        /// Shows the set, or "No armor" when none is worn; upgraded marks the upgraded version.
        /// </summary>
        public void Show(ArmorSetDataInstance armor, bool upgraded)
        {
            this.armor = armor;
            if (armor.data == null) label.SetString("No armor");
            else label.SetString(upgraded ? "{0} +" : "{0}", armor.data.displayName);
        }
    }
}
