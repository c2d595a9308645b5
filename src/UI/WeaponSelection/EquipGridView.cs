using UnityEngine;

namespace BeastBreaker.UI.WeaponSelection
{
    /// <summary>
    /// Grid of the avatar's equipped weapons, one pooled WeaponView each, by weapon type then slot.
    /// </summary>
    public class EquipGridView : MonoBehaviour
    {
        public PrefabPool weaponPool;

        public void ShowEquipped()
        {
            weaponPool.DespawnAll();
            var equipment = GlobalGameData.I.avatarData.equipment;
            foreach (var weapon in equipment.equippedWeapons)
            {
                weaponPool.Spawn<WeaponView>().Show(weapon, equipment.IsEquipmentUpgraded(weapon));
            }
        }
    }
}
