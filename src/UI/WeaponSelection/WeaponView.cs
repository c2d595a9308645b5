using BeastBreaker.Data.Equipment;
using Galnefen.Localization;
using UnityEngine;

namespace BeastBreaker.UI.WeaponSelection
{
    /// <summary>
    /// One weapon of the grid (on a ToggleButton, so it can be selected and inspected).
    /// </summary>
    public class WeaponView : MonoBehaviour
    {
        [SerializeField] private TextView label;

        public Weapon weapon;

        public void Show(Weapon weapon, bool upgraded)
        {
            this.weapon = weapon;
            label.SetString(upgraded ? "{0} +" : "{0}", weapon.displayName);
        }
    }
}
