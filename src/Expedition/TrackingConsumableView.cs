/*
 * Slot showing a consumable's icon and remaining uses, with a tooltip of its name and effect. A
 * null consumable hides both and yields no tooltip. The icon sprite is loaded through AssetManager
 * and shown in the load callback. The count is held in a Resource object that is bound to the
 * count view once and then only has its amount changed.
 */
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.Resources;
using BeastBreaker.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace BeastBreaker.Expedition
{
    public class TrackingConsumableView : ShowTooltipWhenSelected
    {
        [SerializeField]
        private Image icon = default;

        [SerializeField]
        private ResourceView countView = default;

        private Resource countResource;
        
        private ConsumableData consumableData;

        public void SetConsumable(ConsumableData consumableData)
        {
            this.consumableData = consumableData;

            // Created and bound on the first call only. Later calls reuse it, so the view updates
            // through SetAmount.
            if (countResource == null)
            {
                countResource = new Resource(0, -1, false);
                countView.SetResource(countResource);
            }

            if (consumableData == null)
            {
                icon.gameObject.SetActive(false);
                countView.gameObject.SetActive(false);
            }
            else
            {
                // The icon is turned on only in the callback, once the sprite has arrived. The
                // last string labels the load request.
                AssetManager.I.Load<Sprite>(consumableData.icon, asset =>
                {
                    icon.sprite = asset;
                    icon.gameObject.SetActive(true);
                }, AssetGroup.Gameplay, consumableData.name + " consumable icon");
                
                // Shows the consumable's uses as the count.
                countResource.SetAmount(consumableData.uses);
                countView.gameObject.SetActive(true);
            }
        }

        protected override TooltipDetail GetTooltipDetails()
        {
            if (consumableData == null)
            {
                return null;
            }
            
            return new TooltipDetail
            {
                title = consumableData.displayName,
                description = consumableData.effectDescription
            };
        }
    }
}
