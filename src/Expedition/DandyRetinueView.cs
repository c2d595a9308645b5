/*
 * Shows, hides and moves a group of sprites on the expedition region map. Awake makes every sprite
 * transparent, Show makes them opaque and waits for the character's ability animation, and Hide
 * fades them out over 0.2 seconds. MoveTo walks the object along a path of region cells, finishing
 * each tween before starting the next.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BeastBreaker;
using BeastBreaker.Expedition;
using DG.Tweening;
using UnityAsync;
using UnityEngine;
using Galnefen.Attributes;

namespace Expedition
{
    public class DandyRetinueView : MonoBehaviour
    {
        [SerializeField][Cached] private TrackingCharacter character;
        [SerializeField] private float travelTime = 0.2f;
        [SerializeField] private Ease easeType = Ease.Linear;
        [SerializeField][Cached] private SpriteRenderer[] sprites;
        
        private void Awake()
        {
            foreach(var sprite in sprites)
            {
                sprite.color = Color.clear;
            }
        }

        public async Task Show()
        {
            foreach (var sprite in sprites)
            {
                sprite.color = Color.white;
            }

            await character.PlayUseAbility();
        }

        public void Hide()
        {
            foreach (var sprite in sprites)
            {
                sprite.DOFade(0, 0.2f);
            }
        }

        public async Task MoveTo(List<RegionCell> path)
        {
            // Index 0 is skipped, so a path with zero or one cell causes no movement.
            for (var i = 1; i < path.Count; i++)
            {
                var cell = path[i];
                var cellPosition = RegionViewController.I.view
                    .GetViewForCell(cell).transform.position;
                character.SetIsRunning(true, true);

                // Each hop takes travelTime seconds whatever its distance; for example, a
                // four-cell path at 0.2 gives three hops and 0.6 seconds.
                await new WaitForTween(transform.DOMove(cellPosition, travelTime).SetEase(easeType));
            }
        }
    }
}
