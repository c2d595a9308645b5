/*
 * Gives a sprite renderer a random look on Awake. It picks a sprite index, a flip and a hide
 * state, or copies all three from syncSprite when that one has already chosen. The chosen sprite
 * then loads asynchronously, and the flip is applied.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BeastBreaker.Expedition
{
    public class RandomSprite : MonoBehaviour
    {
        [SerializeField] private AssetReferenceSprite[] sprites;
        [SerializeField, Range(0, 1)] private float flipChance = 0.5f;
        [SerializeField, Range(0, 1)] private float hideChance;
        [SerializeField] private RandomSprite syncSprite;

        /// <summary>
        /// -1 means no choice has been made yet, which is how a synced instance tells whether its
        /// source has already run.
        /// </summary>
        public int pickedSpriteIndex { get; private set; } = -1;
        public bool doFlip { get; private set; }
        public bool doHide { get; private set; }

        private async void Awake()
        {
            var spriteRenderer = GetComponent<SpriteRenderer>();

            bool sync = syncSprite != null && syncSprite.pickedSpriteIndex != -1;
            
            if (sync)
            {
                pickedSpriteIndex = syncSprite.pickedSpriteIndex;
                doFlip = syncSprite.doFlip;
                doHide = syncSprite.doHide;
            }
            else
            {
                // Integer Range excludes its maximum, giving 0 to Length-1; an empty array yields
                // 0, which the check below rejects.
                pickedSpriteIndex = Random.Range(0, sprites.Length);
                doFlip = Random.value <= flipChance;
                // With hideChance 0 this is never true, since Random.value is never below 0.
                doHide = Random.value < hideChance;
            }

            // A copied index can exceed this array when the synced source has more sprites.
            if (pickedSpriteIndex >= sprites.Length)
            {
                Debug.LogError($"RandomSprite: Trying to get sprite #{pickedSpriteIndex} on {name}. Sync'd: {sync}", this);
                return;
            }
            
            // Hiding skips the load, so the renderer keeps whatever sprite it already had, though
            // the flip is still applied.
            var spriteReference = doHide ? null : sprites[pickedSpriteIndex];
            if (spriteReference != null)
                spriteRenderer.sprite = await BeastBreaker.AssetManagement.AssetManager.I.Load<Sprite>(spriteReference, name: "random expedition sprite");
            spriteRenderer.flipX = doFlip;
        }
    }
}
