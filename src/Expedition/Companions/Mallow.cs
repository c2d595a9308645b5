/*
 * Walks Mallow to a visible, reachable object of one of the three material types and destroys it.
 * It then fills consumable slot index 2 with the consumable chosen by that object's materialValue
 * of 1, 2 or 3, and walks back.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using BeastBreaker.Data;
using UnityAsync;

namespace BeastBreaker.Expedition.Companions
{
    // Can retrieve a material and turn it into a consumable
    public class Mallow : Companion
    {
        [SerializeField] ConsumableData oneMaterialConsumable;
        [SerializeField] ConsumableData twoMaterialConsumable;
        [SerializeField] ConsumableData threeMaterialConsumable;
        HashSet<RegionObjectType> objectTypes;
        /// <summary>
        /// The accepted types are built in Start, and OnClickCoords reads this set to filter
        /// clicks.
        /// </summary>
        void Start()
        {
            objectTypes = new HashSet<RegionObjectType> {
                RegionObjectType.Material1,
                RegionObjectType.Material2,
                RegionObjectType.Material3
            };
        }

        public override async Task OnClickCoords(Region region, Vector3Int targetCoords)
        {
            RegionCell cell = region.GetCell(targetCoords);
            List<RegionCell> path = GetPathTo(region, targetCoords);

            if (cell.isVisible && cell.regionObject != null && objectTypes.Contains(cell.regionObject.type) && path != null)
            {
                await TravelTo(path, true);
                await character.PlayUseAbility();

                RegionObjects.Material material = (RegionObjects.Material)cell.regionObject;
                // The material reference is taken before the object is destroyed, so its
                // materialValue can still choose the consumable.
                await region.DestroyObject(cell.regionObject);
                // For example, a value of 2 stores twoMaterialConsumable. Any value outside 1 to 3
                // only logs an error and leaves the slot unchanged.
                switch (material.materialValue)
                {
                    case 1:
                        RegionViewController.I.stats.consumables[2] = oneMaterialConsumable;
                        break;
                    case 2:
                        RegionViewController.I.stats.consumables[2] = twoMaterialConsumable;
                        break;
                    case 3:
                        RegionViewController.I.stats.consumables[2] = threeMaterialConsumable;
                        break;
                    default:
                        Debug.LogError($"Materials object has invalid materialValue: {material.materialValue}");
                        break;
                }
                // Raises the items update event, if a listener is attached, after the slot
                // changes.
                RegionViewController.I.stats.onUpdateItems?.Invoke();

                path.Reverse();
                await TravelTo(path);
                Deselect(true);
            }
        }
    }
}
