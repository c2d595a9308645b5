/*
 * A piece placed on a region map cell, holding display text, a type, blocking and visibility
 * flags, and spawn spacing rules. Subclasses override the async hooks for avatar enter, exit,
 * visibility, re-click and destruction. The base versions only track isOccupied, and OnDestroyed
 * goes through OnAvatarExit, so a destroyed object also ends up unoccupied. During map generation,
 * IsValidCell checks a cell against the spacing rules.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Galnefen.Attributes;

namespace BeastBreaker.Expedition
{
    public class RegionObject : MonoBehaviour
    {
        [Serializable]
        public class SpawnRelationship
        {
            /// <summary>
            /// A candidate cell fails when Region.IsObjectInRange reports an object of the
            /// otherObject type within range minDist - 1.
            /// </summary>
            public int minDist;
            public RegionObjectType otherObject;
        }

        public string displayName;
        
        [TextArea]
        public string description;
        
        public RegionObjectType type;

        [Cached] public SpriteRenderer visibleSprite;
        [Cached] public SpriteRenderer fogSprite;
        
        [Header("Game Rules")] 
        public bool blocksPath;
        public bool blocksPathOfBeast;
        public bool blocksSight;
        public bool alwaysVisible;

        public Vector3Int coords { get; set; } // Required on all map objects to work
        public bool isOccupied { get; private set; }

        [Header("Generation Rules")] 
        public List<SpawnRelationship> relationships;

        public virtual void SetIsInFog(bool inFog)
        {
            // Swaps between the visible and fog sprites; an object without a visible sprite is
            // left unchanged.
            if (visibleSprite != null)
            {
                visibleSprite.gameObject.SetActive(!inFog);
                fogSprite.gameObject.SetActive(inFog);
            }
        }

        public virtual async Task OnAvatarEnter(Region region)
        {
            isOccupied = true;
        }

        public virtual async Task OnAvatarExit(Region region)
        {
            isOccupied = false;
        }

        public virtual async Task OnBecomeVisible(Region region)
        {
        }

        public virtual async Task OnReClicked(Region region)
        {
        }

        public virtual async Task OnDestroyed(Region region)
        {
            await OnAvatarExit(region);
        }

        public void FaceRight()
        {
            if (visibleSprite != null)
            {
                // Taking the absolute value before setting the sign makes facing idempotent: x =
                // -2 becomes 2, and a second call leaves 2. The fog sprite is flipped the same
                // way, so both states face alike.
                visibleSprite.transform.localScale = new Vector3(Mathf.Abs(visibleSprite.transform.localScale.x),
                    visibleSprite.transform.localScale.y,
                    visibleSprite.transform.localScale.z);
                fogSprite.transform.localScale = new Vector3(Mathf.Abs(fogSprite.transform.localScale.x),
                    fogSprite.transform.localScale.y,
                    fogSprite.transform.localScale.z);
            }
        }

        public void FaceLeft()
        {
            if (visibleSprite != null)
            {
                // Same as FaceRight with a forced negative x: 2 becomes -2, and -2 stays -2.
                visibleSprite.transform.localScale = new Vector3(-Mathf.Abs(visibleSprite.transform.localScale.x),
                    visibleSprite.transform.localScale.y,
                    visibleSprite.transform.localScale.z);
                fogSprite.transform.localScale = new Vector3(-Mathf.Abs(fogSprite.transform.localScale.x),
                    fogSprite.transform.localScale.y,
                    fogSprite.transform.localScale.z);
            }
        }

        public bool IsValidCell(RegionCell cell, Region region)
        {
            // An occupied cell is never valid, whatever the relationships say.
            if (cell.regionObject != null)
            {
                return false;
            }
            foreach (var spawnRelationship in relationships)
            {
                // With minDist 3, IsObjectInRange is asked about range 2. An empty relationships
                // list accepts any free cell.
                if (region.IsObjectInRange(cell.coords, spawnRelationship.minDist - 1 , spawnRelationship.otherObject))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
