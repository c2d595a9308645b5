/*
 * Links a companion definition to its on-map tracking character and lets the player use its
 * ability on the region. Awake asks the asset manager for the character and links the two once it
 * is ready. Select stores the region view controller and subscribes OnClickCoords to its clicks
 * before firing onSelect. Deselect optionally marks the companion used, then unsubscribes and
 * fires onDeselect, so it needs a prior Select to have set rvc. Subclasses override OnClickCoords
 * and OnAvatarLeaveCell, and use GetPathTo and TravelTo to move the character from coords.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.Dialogue;
using BeastBreaker.RegionObjects;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Expedition
{
    [DisallowMultipleComponent]
    public class Companion : Galnefen.AssetManagement.AddressableMonoBehaviour
    {
        /// <summary>
        /// Every display property below reads through this asset, so it must be assigned in the
        /// inspector.
        /// </summary>
        [SerializeField] private CompanionData companionData;
        [SerializeField] protected string errorString;
        protected RegionViewController rvc;
        public AsyncCallback onSelect = new AsyncCallback();
        public AsyncCallback onDeselect = new AsyncCallback();
        public AsyncCallback onUsed = new AsyncCallback();

        public event Action onScriptChanged;
        
        
        public string displayName => companionData.displayName;
        public string abilityName => companionData.trackingAbilityName;
        public string abilityDescription => companionData.trackingAbilityDescription;
        public AssetReferenceSprite icon => companionData.icon;
        public CompanionId id => companionData.id;
        public CompanionData data => companionData;
        /// <summary>
        /// Only Deselect(true) sets this and only Reactivate clears it; the button view reads it to
        /// make a used companion unclickable.
        /// </summary>
        public bool wasUsed { get; private set; }
        public DialogueScriptMetadata dialogueScript { get; private set; }
        
        public TrackingCharacter character { get; private set; }
        /// <summary>
        /// Grid position of the companion; GetPathTo uses it as the origin cell of every path.
        /// </summary>
        public Vector3Int coords { get; set; }
        
        protected virtual async void Awake()
        {
            // Instantiation completes through the callback, so character stays null until it runs
            // and TravelTo depends on it having done so.
            AssetManager.I.Instantiate<TrackingCharacter>(companionData.trackingChibiPrefab, character =>
            {
                this.character = character;
                character.companion = this;
            });
        }

        

        public virtual async Task Select(RegionViewController rvc)
        {
            // Kept so Deselect can later unsubscribe from the same controller.
            this.rvc = rvc;
            this.rvc.onClickCoords += OnClickCoords;
            await onSelect?.Invoke();
        }
        
        public virtual async Task Deselect(bool exhausted)
        {
            // Only an exhausted deselect marks the companion used and fires onUsed; a cancel
            // passes false and leaves it reusable.
            if (exhausted)
            {
                wasUsed = true;
                await onUsed?.Invoke();
            }

            rvc.onClickCoords -= OnClickCoords;
            rvc.onClickCoords = null;
            await onDeselect?.Invoke();
        }

        public void Reactivate()
        {
            wasUsed = false;
        }

        public void SetDialogueScript(DialogueScriptMetadata script)
        {
            dialogueScript = script;
            // Lets a bound button view show or hide its speech bubble as soon as the script
            // changes.
            onScriptChanged?.Invoke();
        }

        protected void ShowError(string message)
        {
            Debug.LogWarning("Companion error!");
            Deselect(false);
        }
        
        /// <summary>
        /// Looks up the cells at the companion's own coords and at the target, then hands both to
        /// the region's path search along with the optional validator.
        /// </summary>
        protected List<RegionCell> GetPathTo(Region region, Vector3Int targetCoords, Region.PathCellValidator validator = null)
        {
            var origin = region.GetCell(coords);
            var target = region.GetCell(targetCoords);

            return region.GetPath(origin, target, validator);
        }

        protected Task TravelTo(List<RegionCell> path, bool targetCellCenter = false)
        {
            // Movement goes through the character's party, using the tracking move sound of the
            // current expedition biome.
            return character.party.TravelToPosition(character, path, RegionViewController.I.expeditionData.biome.trackingMoveSound, targetCellCenter);
        }

        /// <summary>
        /// Default handlers do nothing; companion subclasses override them to react to clicks and
        /// avatar moves.
        /// </summary>
        public virtual async Task OnClickCoords(Region region, Vector3Int targetCoords) { }
        public virtual async Task OnAvatarLeaveCell(Region region) { }
    }
}
