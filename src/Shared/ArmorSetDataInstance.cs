using BeastBreaker.Data.Equipment;

namespace BeastBreaker.Shared
{
    /// <summary>
    /// The armor set the avatar wears (data is null when none is worn).
    /// </summary>
    public class ArmorSetDataInstance
    {
        public ArmorSetData data;

        public static ArmorSetDataInstance GetCurrent(AvatarEquipment equipment)
        {
            return new ArmorSetDataInstance { data = equipment.armor };
        }
    }
}
