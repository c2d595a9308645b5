using UnityEngine;

namespace BeastBreaker.Data.Equipment
{
    public enum WeaponType
    {
        Sword,
        Hammer,
        Spear,
        Bow,
    }

    /// <summary>
    /// A piece of equipment the avatar can wear or wield.
    /// </summary>
    public class Equipment : ScriptableObject
    {
        public string displayName;
        [TextArea] public string description;
    }

    public class Weapon : Equipment
    {
        public WeaponType weaponType;
    }

    public class ArmorSetData : Equipment
    {
    }
}
