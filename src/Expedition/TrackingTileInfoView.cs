/*
 * Fills a panel with a region tile's sprite, name and description in one of four states: a known
 * object, unknown, empty, or blank. ShowUnknown and ShowEmpty use serialized strings for their
 * labels, and Hide passes null to both labels.
 */
using BeastBreaker.AssetManagement;
using UnityEngine;
using UnityEngine.UI;
using Galnefen.Localization;

namespace BeastBreaker.Expedition
{
    public class TrackingTileInfoView : MonoBehaviour
    {
        [SerializeField] private Image sprite;
        [SerializeField] private TextView nameLabel;
        [SerializeField] private TextView descriptionLabel;
        [SerializeField] private GameObject unknownIcon;
        [SerializeField] private string unknownTitle;
        [SerializeField] private string unknownDescription;
        [SerializeField] private string emptyTitle;
        [SerializeField] private string emptyDescription;

        public void Show(RegionObject regionObject)
        {
            // Objects without a visible sprite are ignored, so the panel keeps whatever the
            // previous call showed.
            if (regionObject.visibleSprite == null) return;
            sprite.enabled = true;
            unknownIcon.SetActive(false);
            sprite.sprite = regionObject.visibleSprite.sprite;
            nameLabel.SetString(regionObject.displayName);
            descriptionLabel.SetString(regionObject.description);
        }

        public void ShowUnknown()
        {
            unknownIcon.SetActive(true);
            // The sprite is disabled and only the unknown icon is shown alongside the unknown
            // labels.
            sprite.enabled = false;
            nameLabel.SetString(unknownTitle);
            descriptionLabel.SetString(unknownDescription);
        }

        public void ShowEmpty()
        {
            unknownIcon.SetActive(false);
            // The empty state hides both the sprite and the unknown icon.
            sprite.enabled = false;
            nameLabel.SetString(emptyTitle);
            descriptionLabel.SetString(emptyDescription);
        }

        public void Hide()
        {
            sprite.enabled = false;
            unknownIcon.SetActive(false);
            nameLabel.SetString(null);
            descriptionLabel.SetString(null);
        }
    }
}
