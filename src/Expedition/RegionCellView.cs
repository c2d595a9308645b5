/*
 * Draws one RegionCell as two cover sprites over an object view. The unexplored cover stays opaque
 * until the cell has been seen, and the fog is opaque over unexplored cells but partly transparent
 * over explored cells not in sight. SetCell binds a cell and snaps the covers to its state, after
 * which the cell's callbacks drive fades; they are subscribed in OnEnable or SetCell and removed
 * in OnDisable or before rebinding. wasExplored and wasUnfogged hold the last state so a fade
 * starts only on a change, and animId lets a newer fog fade cancel an older one.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen;

#endregion

namespace BeastBreaker.Expedition {
    public class RegionCellView : MonoBehaviour {
        public SpriteRenderer fogOfWar;
        public SpriteRenderer unexplored;
        public RegionObjectView objectView;

        public float fadeTime = .5f;
        private bool wasExplored;
        private bool wasUnfogged;
        public RegionCell cell { get; private set; }
        public RegionView regionView { get; private set; }

        /// <summary>
        /// Each fog fade increments this and captures the value, and one whose id no longer matches
        /// stops on its next frame, so only the latest fog fade writes alpha.
        /// </summary>
        private int animId;

        private void OnEnable() {
            StartListeners();
        }

        private void OnDisable() {
            StopListeners();
        }

        /// <summary>
        /// The old cell's listeners are removed before the field changes, since StopListeners
        /// unsubscribes from whatever cell is current.
        /// </summary>
        public void SetCell(RegionCell cell, RegionView regionView) {
            if (this.cell != null) {
                StopListeners();
            }

            this.cell = cell;
            this.regionView = regionView;

            transform.localPosition = regionView.CoordsToWorld(cell.coords);
            name = cell.coords.ToString();

            bool alwaysVisible = cell.regionObject != null && cell.regionObject.alwaysVisible;
            bool explored = cell.wasVisible || alwaysVisible;
            bool unfogged = cell.isVisible && explored;

            // Fades left running for an earlier cell stop. The covers take this cell's alpha: opaque,
            // or the partly transparent fog over an explored cell.
            StopAllCoroutines();
            unexplored.color = unexplored.color.HardAlpha(1);
            fogOfWar.color = fogOfWar.color.HardAlpha(explored ? 0.6f : 1);
            unexplored.gameObject.SetActive(!explored);
            fogOfWar.gameObject.SetActive(!unfogged);

            objectView.SetObject(cell.isVisible ? cell.regionObject : null);
            if (cell.regionObject != null) {
                cell.regionObject.SetIsInFog(!cell.isVisible);
            }

            wasExplored = explored;
            wasUnfogged = unfogged;

            // A disabled view subscribes in OnEnable instead.
            if (isActiveAndEnabled) {
                StartListeners();
            }
        }

        private void StartListeners() {
            if (cell == null) {
                return;
            }
            
            cell.onChangeVisibility += OnChangeVisibility;
            cell.onChangeObject += OnChangeObject;
        }

        private void StopListeners() {
            if (cell == null) {
                return;
            }
            
            cell.onChangeVisibility -= OnChangeVisibility;
            cell.onChangeObject -= OnChangeObject;
        }

        /// <summary>
        /// While hidden, objectView is left as it was, so it keeps showing the object last seen,
        /// and that object is only told it is in fog.
        /// </summary>
        private async void OnChangeVisibility() {
            bool alwaysVisible = cell.regionObject != null && cell.regionObject.alwaysVisible;
            bool explored = cell.wasVisible || alwaysVisible;
            bool unfogged = cell.isVisible && explored;

            if (cell.isVisible) {
                objectView.SetObject(cell.regionObject);
                if (cell.regionObject != null) {
                    cell.regionObject.SetIsInFog(false);
                }
            }
            else if (cell.regionObject != null) {
                cell.regionObject.SetIsInFog(true);
            }

            List<Task> tasks = new List<Task>();

            // Fades start only when the state differs from the remembered one, so repeated
            // callbacks with the same state start nothing.
            if (explored && !wasExplored) {
                StartCoroutine(HideUnexploredCo());
            }

            if (unfogged && !wasUnfogged) {
                StartCoroutine(HideFogCo());
            }
            else if (!unfogged && wasUnfogged) {
                StartCoroutine(ShowFogCo());
            }
            
            wasUnfogged = unfogged;
            wasExplored = explored;

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Fades from the current alpha rather than from 1, so a partly faded cover continues
        /// smoothly, then switches the sprite off. With fadeTime 0.5 and 0.25 s elapsed, the
        /// progress passed to SmoothOut is 0.5.
        /// </summary>
        private IEnumerator HideUnexploredCo() {
            unexplored.gameObject.SetActive(true);

            float startAlpha = unexplored.color.a;
            float endAlpha = 0;

            float t = 0;
            while (t < fadeTime) {
                t += Time.deltaTime;
                float normT = VoHelp.SmoothOut(Mathf.Clamp01(t / fadeTime));
                float alpha = Mathf.Lerp(startAlpha, endAlpha, normT);
                unexplored.color = unexplored.color.HardAlpha(alpha);

                yield return null;
            }

            unexplored.gameObject.SetActive(false);
        }

        private IEnumerator HideFogCo() {
            animId++;
            int id = animId;

            fogOfWar.gameObject.SetActive(true);

            float startAlpha = fogOfWar.color.a;
            float endAlpha = 0;

            float t = 0;
            while (t < fadeTime) {
                t += Time.deltaTime;
                float normT = VoHelp.SmoothOut(Mathf.Clamp01(t / fadeTime));
                float alpha = Mathf.Lerp(startAlpha, endAlpha, normT);
                fogOfWar.color = fogOfWar.color.HardAlpha(alpha);

                yield return null;

                // The id check comes after the yield, so a superseded fade exits before writing
                // alpha again.
                if (id != animId) {
                    yield break;
                }
            }

            fogOfWar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Leaves the fog active at 0.6 alpha, the level SetCell uses over explored cells.
        /// </summary>
        private IEnumerator ShowFogCo() {
            animId++;
            int id = animId;

            fogOfWar.gameObject.SetActive(true);

            float startAlpha = fogOfWar.color.a;
            float endAlpha = 0.6f;

            float t = 0;
            while (t < fadeTime) {
                t += Time.deltaTime;
                float normT = VoHelp.SmoothOut(Mathf.Clamp01(t / fadeTime));
                float alpha = Mathf.Lerp(startAlpha, endAlpha, normT);
                fogOfWar.color = fogOfWar.color.HardAlpha(alpha);

                yield return null;

                if (id != animId) {
                    yield break;
                }
            }
        }

        /// <summary>
        /// An object change on a hidden cell is not shown here, and the view picks it up when
        /// OnChangeVisibility next finds the cell visible.
        /// </summary>
        private void OnChangeObject() {
            if (cell.isVisible) {
                objectView.SetObject(cell.regionObject);
            }
        }
    }
}
