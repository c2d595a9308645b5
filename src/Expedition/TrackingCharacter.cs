/*
 * Party member figure on the tracking map. It scales itself on Awake, flips horizontally for
 * facing, and drives the animator's running bool and ability trigger. WaitForAnimation polls every
 * frame until the awaited state has played through once. It ends sooner if Signal_EarlyExit was
 * called and the wait allows early exit.
 */
using System;
using System.Threading.Tasks;
using BeastBreaker.Data;
using UnityEngine;
using UnityAsync;
using Galnefen.Attributes;

#pragma warning disable 4014

namespace BeastBreaker.Expedition
{
    public class TrackingCharacter : MonoBehaviour
    {
        public float scale = 0.75f;
    
        public static readonly int IsRunning = Animator.StringToHash("Is Running");
        public static readonly int UseAbility = Animator.StringToHash("Use Ability");

        [Cached]
        public Animator animator;

        public bool isFacingRight;
        private bool earlyExitTriggered = false;

        public TrackingParty party { get; set; }
        public Companion companion { get; set; }

        private void Awake()
        {
            // SetFacing multiplies by the same scale, so flipping keeps this size.
            transform.localScale = Vector3.one * scale;
        }

        public void SetIsRunning(bool isRunning, bool faceRight = true)
        {
            SetFacing(faceRight);
            animator.SetBool(IsRunning, isRunning);
        }

        public void SetFacing(bool faceRight)
        {
            // isFacingRight marks the art's own facing, and x becomes -1 when the requested facing
            // differs. For example, with isFacingRight false and faceRight true, x is -1 × 0.75 =
            // -0.75.
            transform.localScale = new Vector3(faceRight == isFacingRight ? 1 : -1, 1, 1) * scale;
        }

        public async Task PlayUseAbility()
        {
            animator.SetTrigger(UseAbility);
            await WaitForAnimation(UseAbility, true);
        }

        public async Task WaitForAnimation(int animationHash, bool allowEarlyExit)
        {
            var isInState = false;
            // Waiting one update first gives a trigger set just before the call time to take
            // effect before the state is read.
            await Await.NextUpdate();
            await Await.Until(() =>
            {
                var currentState = animator.GetCurrentAnimatorStateInfo(0);
                // isInState latches once the state is seen, so normalizedTime from the state
                // before it is never taken as completion.
                if (currentState.shortNameHash == animationHash)
                {
                    isInState = true;
                }
                // && binds tighter than ||, so the early signal ends the wait only when
                // allowEarlyExit is true. Otherwise the wait ends when the state's normalizedTime
                // reaches 1.
                return earlyExitTriggered && allowEarlyExit || (isInState && currentState.normalizedTime >= 1f);
            });
            // Cleared after every wait so the next wait does not end at once on a stale signal.
            earlyExitTriggered = false;
        }

        public void Signal_EarlyExit()
        {
            earlyExitTriggered = true;
        }
    }
}
