using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Galnefen;

namespace BeastBreaker.Expedition {
    /// <summary>
    /// Shows a region as pooled cell views, maps cell coordinates to world positions, and frames
    /// the camera on the region.
    /// </summary>
    public class RegionView : MonoBehaviour {
        // Public Fields
        public PrefabPool cellPool;
        public float cellWidth = 50.0F;
        public float cellHeight = 57.735027f;
        public StampInfo stampInfo;
        public WorldCamera worldCamera;
        public RectTransform playfield;
        public RectTransform canvasTransform;
        List<RegionCellView> allCellViews;
        /// <summary>
        /// Stays zero until ShowRegion runs, so AlignCameraToRegion skips alignment before then.
        /// </summary>
        float regionWidth;
        float regionHeight;

        /// <summary>
        /// Re-frames the camera whenever the screen size changes while this view is enabled.
        /// </summary>
        void OnEnable() => PlatformState.onChangeScreenSize += AlignCameraToRegion;

        void OnDisable() => PlatformState.onChangeScreenSize -= AlignCameraToRegion;

        public void ShowRegion(Region region) {
            
            allCellViews = new List<RegionCellView>();

            // Returns the previous region's views to the pool before new ones are spawned.
            cellPool.DespawnAll();

            float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;

            foreach (var potentialCell in region.allCells) {
                var cellView = cellPool.Spawn<RegionCellView>();
                cellView.SetCell(potentialCell, this);
                allCellViews.Add(cellView);

                // The bounds are read from each view's position after SetCell.
                minX = Mathf.Min (cellView.transform.position.x, minX);
                maxX = Mathf.Max (cellView.transform.position.x, maxX);
                minY = Mathf.Min (cellView.transform.position.y, minY);
                maxY = Mathf.Max (cellView.transform.position.y, maxY);
            }
            
            // Pads the span of cell positions by 1.5 cell widths, so cells from x 0 to 200 with
            // width 50 give 275.
            regionWidth = (maxX - minX) + (cellWidth * 1.5f);
            regionHeight = (maxY - minY) + (cellWidth * 1.5f);
        }
        
        public Vector3 CoordsToWorld(Vector3Int coords) {
            var stride = cellWidth;
            // Adds two VoHelp2D.GetVector terms, given 120 and 60, with lengths scaled by the cell
            // width; coords.z is unused.
            return new Vector2() + 
                    VoHelp2D.GetVector(120, coords.x * stride) +
                    VoHelp2D.GetVector(60, coords.y * stride);
        }

        public RegionCellView GetViewForCell (RegionCell cell) {
            // Linear search that returns null when no view shows the cell.
            return allCellViews.FirstOrDefault(x => x.cell == cell);
        }

        public RegionCell GetCellAtPoint (Vector2 worldPos) {
            // Only cells within half a cell width count (radius 25, squared 625, for width 50),
            // and the nearest one wins; otherwise null.
            var minDistSq = Mathf.Pow(cellWidth * 0.5f, 2);
            RegionCell result = null;

            foreach (var cellView in allCellViews) {
                var distSq = ((Vector2)cellView.transform.position - worldPos).sqrMagnitude;
                if (distSq < minDistSq) {
                    minDistSq = distSq;
                    result = cellView.cell; 
                }
            }
            return result;
        }

        public void AlignCameraToRegion() {
            if (this.regionWidth == 0) return;
            
            var worldPos = playfield.parent.TransformPoint(playfield.localPosition);
            // Expresses the playfield's position in canvas space, which is used to offset the
            // camera.
            var rootPos = canvasTransform.InverseTransformPoint(worldPos);
            var regionHeight = (this.regionHeight * (canvasTransform.rect.height / playfield.rect.height));

            // Scales the region up by the canvas-to-playfield ratio so it fits the playfield;
            // dividing by aspect puts the width in height units.
            var regionWidth = (this.regionWidth * (canvasTransform.rect.width / playfield.rect.width)) / worldCamera.camera.aspect;

            // The larger dimension decides the zoom so that both dimensions fit.
            var regionSize = Mathf.Max(regionHeight, regionWidth);

            var ratioW = regionSize / canvasTransform.rect.height;

            var finalAnchor = new Vector2(-rootPos.x, -rootPos.y) * ratioW;
            
            // Orthographic size is half the visible height.
            worldCamera.camera.orthographicSize = regionSize * 0.5f;
            worldCamera.position = finalAnchor;
        }
    }
}
