using DG.Tweening;
using UnityAsync;

namespace BeastBreaker
{
    /// <summary>
    /// `await new WaitForTween(tween)` resumes once the tween has completed or was killed.
    /// </summary>
    public struct WaitForTween : IAwaitInstruction
    {
        private readonly Tween tween;

        public WaitForTween(Tween tween)
        {
            this.tween = tween;
        }

        public bool IsCompleted() => tween == null || !tween.IsActive() || tween.IsComplete();
    }
}
