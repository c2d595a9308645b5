/*
 * Moves a party of tracking characters across the region view with DOTween tweens, awaiting each
 * tween as a task. The skipper is placed first in the character list in Awake, and every later
 * character's list position, minus one, picks its slot in a cell's formation, so the order of
 * AddCharacter calls decides each member's slot. A group move starts each member's own walk along
 * the same path with a short stagger, then waits for all of them. Formations come from each cell,
 * or from the default formation when the cell gives none.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using DG.Tweening;
using UnityAsync;
using UnityEngine;


namespace BeastBreaker.Expedition
{
    public class TrackingParty : MonoBehaviour
    {
        public float travelTime = 1.0f;
        public float perCharacterTravelDelay = 0.1f;
        public Ease easeType;

        public PartyFormation defaultFormation;
        public TrackingCharacter skipper;

        /// <summary>
        /// Index 0 is always the skipper; index n (n ≥ 1) uses formation.partyPoints[n - 1].
        /// </summary>
        private List<TrackingCharacter> allCharacters;
        /// <summary>
        /// Reused across group moves and cleared only after all the collected tasks finish.
        /// </summary>
        private List<Task> moveTasks;
        
        private void Awake()
        {
            allCharacters = new List<TrackingCharacter>(4) { skipper };
            moveTasks = new List<Task>(4);
        }

        public void AddCharacter(TrackingCharacter character)
        {
            allCharacters.Add(character);
            // Passing false keeps the character's local position, so it moves to that offset
            // inside the party rather than keeping its world spot.
            character.transform.SetParent(transform, false);
            character.party = this;
        }

        public void RemoveCharacter(TrackingCharacter character)
        {
            allCharacters.Remove(character);
            // Without the second argument the character keeps its world position when detached.
            character.transform.SetParent(null);
            character.party = null;
        }

        /// <summary>
        /// Walks one character cell by cell through path, skipping path[0], awaiting one tween of
        /// travelTime per step; when path is null it only plays the sound and stops the running
        /// state.
        /// </summary>
        public async Task TravelToPosition(TrackingCharacter character, List<RegionCell> path, string moveSound,
            bool targetCellCenter = false)
        {
            if (path != null)
            {
                // The skipper's own index gives -1 here, but the skipper never reads this value.
                int formationPointIndex = allCharacters.IndexOf(character) - 1;
                for (int i = 1; i < path.Count; i++)
                {
                    SoundController.I.PlayOneShot(moveSound);
                    
                    PartyFormation formation = path[i].GetPartyFormation() ?? defaultFormation;
                    Vector2 position = character == skipper ? formation.skipperPoint : formation.partyPoints[formationPointIndex];

                    Vector3 start = character.transform.position;
                    Transform cell = RegionViewController.I.view.GetViewForCell(path[i]).transform;
                    // With targetCellCenter the formation offset is ignored and the character goes
                    // to the cell's pivot; otherwise the formation point is taken from the cell's
                    // local space into world space.
                    Vector3 end = targetCellCenter ? cell.position : cell.TransformPoint(position);
                    
                    // Faces right only when the step ends further right; a purely vertical step
                    // faces left.
                    character.SetIsRunning(true, end.x > start.x);
                    await new WaitForTween(character.transform.DOMove(end, travelTime)
                        .SetEase(easeType));
                }

                if (character.companion != null)
                {
                    // Runs after the last step, so the companion's coordinates jump to the final
                    // cell and do not follow each step.
                    character.companion.coords = path[path.Count - 1].coords;
                }
            }
            else
            {
                SoundController.I.PlayOneShot(moveSound);
            }
            character.SetIsRunning(false, faceRight: true);
        }

        public async Task TravelToPosition(List<RegionCell> path, string moveSound)
        {
            if (path != null)
            {
                // Each member starts perCharacterTravelDelay after the previous one: with the 0.1
                // default and four members, the last one leaves 0.3 seconds after the skipper.
                for (int i = 0; i < allCharacters.Count; i++)
                {
                    if (i > 0)
                    {
                        await Await.Seconds(perCharacterTravelDelay);
                    }
                    moveTasks.Add(TravelToPosition(allCharacters[i], path, moveSound));
                }
                await Task.WhenAll(moveTasks);
                moveTasks.Clear();
            }
        }

        public void GetIntoFormation(RegionCell cell)
        {
            // Places the whole party on one cell at once, with no stagger and no sound.
            PartyFormation formation = cell.GetPartyFormation() ?? defaultFormation;
            Transform cellTransform = RegionViewController.I.view.GetViewForCell(cell).transform;
            GetToFormationPoint(skipper, cellTransform.TransformPoint(formation.skipperPoint));
            
            for (int i = 1; i < allCharacters.Count; i++)
            {
                allCharacters[i].companion.coords = cell.coords;
                // The returned task is not awaited, so all the tweens run together and this method
                // returns at once.
                GetToFormationPoint(allCharacters[i], cellTransform.TransformPoint(formation.partyPoints[i - 1]));
            }
        }

        private async Task GetToFormationPoint(TrackingCharacter character, Vector3 position)
        {
            // Takes three quarters of travelTime, 0.75 seconds with the 1.0 default.
            await new WaitForTween(character.transform.DOMove(position, travelTime * 0.75f).SetEase(Ease.InOutSine));
        }
    }
}
