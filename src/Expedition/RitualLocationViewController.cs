/*
 * Shows the ritual site for one region cell. When the avatar enters a cell that is not the site,
 * it marks the seen cells on the hex line through the avatar that contains the site. Awake hides
 * the view and subscribes to the perform button and to the region controller's enter and leave
 * events, and each event calls RefreshVisibility. SpawnRitualLocation must set the target cell
 * before anything appears. Performing the ritual sets the region's essence, notifies listeners and
 * clears the target cell, so the button and indicators stay off afterwards.
 */
using System.Collections.Generic;
using BeastBreaker.Data;
using UnityEngine;
using Galnefen;

namespace BeastBreaker.Expedition
{
    public class RitualLocationViewController : MonoBehaviour
    {
        [SerializeField]
        private GameObject ritualLocationView = default;
        
        [SerializeField]
        private ToggleButton performButton = default;
        
        [SerializeField]
        private EssenceData arcaneEssence = default;

        [SerializeField]
        private PrefabPool directionIndicatorPool = default;
        
        /// <summary>
        /// Target cell. Null means no ritual is pending, which keeps the perform button hidden and
        /// skips the indicator search.
        /// </summary>
        private RegionCell ritualCell;

        private void Awake()
        {
            ritualLocationView.SetActive(false);
            performButton.onConfirm += OnPerformRitualClicked;
            // Passing false means no indicators spawn at start. RefreshVisibility reads
            // RegionViewController.I, so that singleton must already exist here.
            RefreshVisibility(false);
            RegionViewController.I.onAvatarEnterCell += OnAvatarEnterCell;
            RegionViewController.I.onAvatarLeaveCell += OnAvatarLeaveCell;
        }

        private void OnDestroy()
        {
            performButton.onConfirm -= OnPerformRitualClicked;
            // The singleton may already be gone during teardown, so it is checked before
            // unsubscribing.
            if (RegionViewController.I != null)
            {
                RegionViewController.I.onAvatarEnterCell -= OnAvatarEnterCell;
                RegionViewController.I.onAvatarLeaveCell -= OnAvatarLeaveCell;
            }
        }

        private void OnAvatarEnterCell()
        {
            RefreshVisibility(true);
        }

        private void OnAvatarLeaveCell()
        {
            RefreshVisibility(false);
        }

        private void RefreshVisibility(bool isEntering)
        {
            var currentCoords = RegionViewController.I.avatarCoords;
            
            var isSameCoords = ritualCell != null && ritualCell.coords == currentCoords;

            performButton.gameObject.SetActive(isSameCoords);
            
            // Indicators from the previous call are always despawned first, so every refresh,
            // including one on leaving, starts with none.
            directionIndicatorPool.DespawnAll();

            if (isSameCoords)
            {
                ritualLocationView.SetActive(true);
            }
            else if (ritualCell != null && isEntering)
            {
                // Indicators spawn only on entering a cell. Leaving a cell only clears them.
                var region = RegionViewController.I.region;
                var regionViewController = RegionViewController.I;
                // Each inner pair holds the two opposite cube-coordinate steps of one hex axis,
                // and each step's components sum to zero. For example, down+forward is (0,-1,1)
                // and up+back is (0,1,-1).
                var axes = new[] { new[] { Vector3Int.down + Vector3Int.forward, Vector3Int.up + Vector3Int.back }, new[] { Vector3Int.right + Vector3Int.back, Vector3Int.left + Vector3Int.forward }, new[] { Vector3Int.left + Vector3Int.up, Vector3Int.right + Vector3Int.down } };
                
                var list = new List<(RegionCell cell, Vector3Int direction)>();
                
                foreach (var axis in axes)
                {
                    // The list is reset per axis, so only cells on an axis that holds the ritual
                    // cell get indicators.
                    list.Clear();
                    var foundRitual = false;
                    foreach (var direction in axis)
                    {
                        var targetCoords = currentCoords + direction;
                        var targetCell = region.GetCell(targetCoords);
                        // Walks outward one step at a time until GetCell returns null.
                        while (targetCell != null)
                        {
                            // The walk does not stop at the ritual cell, so seen cells beyond it
                            // on the same line are marked too.
                            if (targetCoords == ritualCell.coords)
                            {
                                foundRitual = true;
                            }

                            // A cell counts if it is visible now, or if it was seen before and
                            // does not hold an obstacle.
                            if (targetCell.isVisible || (targetCell.wasVisible && (targetCell.regionObject == null || targetCell.regionObject.type != RegionObjectType.Obstacle)))
                            {
                                list.Add((targetCell, direction));
                            }

                            targetCoords = targetCoords + direction;
                            targetCell = region.GetCell(targetCoords);
                        }
                    }

                    // The whole axis, in both directions, is marked once the ritual cell turns up
                    // in either direction.
                    if (foundRitual)
                    {
                        foreach (var (cell, direction) in list)
                        {
                            var cellView = regionViewController.view.GetViewForCell(cell);
                            var directionIndicator = directionIndicatorPool.Spawn<RitualLocationDirectionIndicator>();
                            // The direction sets the marker's angle. Both steps of the first axis
                            // have x = 0, giving 0 degrees. The second axis, for example (1,0,-1),
                            // has y = 0, giving 60. The third, for example (-1,1,0), has z = 0,
                            // giving -60.
                            directionIndicator.SetData(cellView.transform.position, direction);
                        }
                    }
                }
            }
        }

        private void OnPerformRitualClicked()
        {
            var currentRegion = RegionViewController.I.region;
            currentRegion.stats.essence = arcaneEssence;
            // Listeners of onUpdateItems are told after the new essence is in place.
            currentRegion.stats.onUpdateItems?.Invoke();
            // Clearing the cell before the refresh makes isSameCoords false, which hides the
            // button and skips the indicator search.
            ritualCell = null;
            ritualLocationView.SetActive(false);
            RefreshVisibility(false);
        }

        public void SpawnRitualLocation(RegionCell cell)
        {
            ritualCell = cell;
            // Only positions the view. It becomes visible when the avatar next enters that cell.
            ritualLocationView.transform.position = RegionViewController.I.view.GetViewForCell(cell).transform.position;
        }
    }
}
