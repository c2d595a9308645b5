/*
 * Holds one hex cell's place in a Region, its neighbor links, its object and its visibility, and
 * raises two async callback lists when either changes. SetObject re-runs SetVisible with the
 * current sight flag, so a new object gets the same visibility handling as a sight change before
 * onChangeObject fires.
 */
#region

using System.Collections.Generic;
using System.Threading.Tasks;
using BeastBreaker;
using UnityEngine;
using Galnefen;
using Action = System.Action;

#endregion

namespace BeastBreaker.Expedition {
    public class RegionCell {
        public Region region { get; private set; }
        public Vector3Int coords { get; private set; }
        public List<RegionCell> neighbors { get; private set; }

        public RegionObject regionObject { get; private set; }
        public bool canSee { get; private set; }

        public bool alwaysVisible { get; set; }

        /// <summary>
        /// True if the cell is forced visible, is currently seen, or holds an always-visible
        /// object.
        /// </summary>
        public bool isVisible => alwaysVisible || canSee || (regionObject != null && regionObject.alwaysVisible);
        public bool wasVisible { get; private set; } // Was visible, so it's not unexplored.

        /// <summary>
        /// Refreshed whenever the cell is visible, so it keeps the last object seen once the cell
        /// goes dark.
        /// </summary>
        public RegionObject lastVisibleObj { get; private set; }

        // A list of async callbacks to be called when a sight-changed event happens
        public AsyncCallback onChangeVisibility = new AsyncCallback();
        
        // A list of async callbacks to be called when the object changed
        public AsyncCallback onChangeObject = new AsyncCallback();

        public RegionCell(Region region, Vector3Int coords) {
            this.region = region;
            this.coords = coords;
            neighbors = new List<RegionCell>();
        }

        /// <summary>
        /// wasVisible is only ever set to true, so once seen a cell stays explored.
        /// </summary>
        public async Task SetVisible(bool flag) {
            canSee = flag;
            if (isVisible) lastVisibleObj = regionObject;
            if (flag) {
                wasVisible = true;
            }

            await onChangeVisibility?.Invoke();
        
            if (isVisible && regionObject != null) {
                await regionObject.OnBecomeVisible(region);
            }
        }
        
        /// <summary>
        /// With isPrefab set, the reference is stored but the coords write, visibility refresh and
        /// callbacks are skipped.
        /// </summary>
        public async Task SetObject(RegionObject regionObject, bool isPrefab = false) {
            this.regionObject = regionObject;
            
            if (regionObject != null && !isPrefab) {
                this.regionObject.coords = coords;
            }

            if (isVisible) {
                lastVisibleObj = regionObject;
            }

            if (!isPrefab) {
                await SetVisible(canSee);
                await onChangeObject?.Invoke();
            }
        }

        public Vector2 GetPixelPosition() {
            return Vector2.zero + VoHelp2D.GetVector(120f, coords.x) + VoHelp2D.GetVector(60f, coords.y);
        }

        public Vector3 GetWorldPosition() {
            return RegionViewController.I.view.CoordsToWorld(coords);
        }

        public PartyFormation GetPartyFormation() {
            if (regionObject == null) {
                return null;
            }

            return regionObject.GetComponent<PartyFormation>();
        }
    }
}
