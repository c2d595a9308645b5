/*
 * Connects the companion list to the region. SetCompanions copies the list, hides the object when
 * it is empty, and renders the choices. Clicking a companion selects it, records it as active,
 * switches to the prompt, and starts its Select; when that companion fires onDeselect the list is
 * shown again. Whenever the avatar leaves a cell, each companion activated since the last move
 * gets OnAvatarLeaveCell and the active list starts over.
 */
using System.Collections.Generic;
using System.Linq;
using Galnefen;
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class CompanionViewController : MonoBehaviour
    {
        public CompanionView view;
        public RegionViewController region;
        public ToggleButtonGroup toggleButtonGroup;
        
        public List<Companion> companions { get; private set; }
        public Companion selectedCompanion { get; private set; }

        private List<Companion> activeCompanions;
        
        private void OnEnable()
        {
            region.onAvatarLeaveCell += OnAvatarLeaveCell;
            view.onClickCompanion += OnClickCompanion;
            view.onClickCancel += OnClickCancel;
        }

        private void OnDisable()
        {
            region.onAvatarLeaveCell -= OnAvatarLeaveCell;
            view.onClickCompanion -= OnClickCompanion;
            view.onClickCancel -= OnClickCancel;
        }

        public void SetCompanions(List<Companion> companions)
        {
            // With zero companions the whole controller is hidden.
            gameObject.SetActive(companions.Count > 0);
            // A copy, so later changes to the caller's list don't reach the view.
            this.companions = new List<Companion>();
            foreach (var companion in companions)
            {
                this.companions.Add(companion);
            }
            
            view.ShowCompanions(this.companions);
            activeCompanions = new List<Companion>();
        }

        private void OnClickCompanion(Companion companion)
        {
            selectedCompanion = companion;
            // Removed again in OnDeselectActiveCompanion, so each selection holds one
            // subscription.
            selectedCompanion.onDeselect += OnDeselectActiveCompanion;
            // Selecting the same companion twice between moves adds it twice, so it is notified
            // twice.
            activeCompanions.Add(selectedCompanion);
            view.ShowPrompt(companion);
            // Not awaited: the prompt is already shown while selection runs.
            companion.Select(region);
        }

        private void OnDeselectActiveCompanion()
        {
            selectedCompanion.onDeselect -= OnDeselectActiveCompanion;
            view.ShowCompanions(companions);
        }

        private void OnClickCancel()
        {
            // Passing false returns the companion without marking it used.
            selectedCompanion.Deselect(false);
        }

        private void OnAvatarLeaveCell()
        {
            foreach (var companion in activeCompanions)
            {
                companion.OnAvatarLeaveCell(region.region);
            }
            
            // Starting a new list makes each activation notified only once.
            activeCompanions = new List<Companion>();
        }
    }
}
