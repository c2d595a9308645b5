using System;
using System.Collections.Generic;
using System.Linq;

namespace BeastBreaker.Data.Equipment
{
    /// <summary>
    /// The avatar's loadout: the weapons in the slots of each weapon type, which weapon type is
    /// in hand, the armor set worn, and which equipment has been upgraded.
    /// </summary>
    [Serializable]
    public class AvatarEquipment
    {
        public const int slotsPerWeaponType = 2;

        public WeaponType selectedWeapon;
        public ArmorSetData armor;
        public List<Equipment> upgradedEquipment = new List<Equipment>();

        private readonly Dictionary<WeaponType, Weapon[]> weaponSlots = new Dictionary<WeaponType, Weapon[]>();

        /// <summary>
        /// Every equipped weapon, by weapon type then slot.
        /// </summary>
        public IEnumerable<Weapon> equippedWeapons =>
            weaponSlots.OrderBy(x => x.Key).SelectMany(x => x.Value).Where(x => x != null);

        public void EquipWeapon(Weapon weapon, int slot)
        {
            if (!weaponSlots.TryGetValue(weapon.weaponType, out Weapon[] slots))
            {
                weaponSlots[weapon.weaponType] = slots = new Weapon[slotsPerWeaponType];
            }
            slots[slot] = weapon;
        }

        public void EquipArmor(ArmorSetData armor)
        {
            this.armor = armor;
        }

        public bool IsEquipmentUpgraded(Equipment equipment) => upgradedEquipment.Contains(equipment);
    }
}
