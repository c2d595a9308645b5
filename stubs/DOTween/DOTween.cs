// Stand-in for DOTween (namespace DG.Tweening): tweens of a transform's position and of sprite / canvas-group
// alpha, with easing and onComplete. Tweens advance each frame by Time.deltaTime through an EngineHost ticker.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>The eases the code uses, with DOTween's values.</summary>
    public enum Ease { Unset, Linear, InOutSine = 4, OutQuad = 6 }

    public delegate void TweenCallback();

    /// <summary>
    /// A running tween. It starts on the frame after it is made (capturing the start value then), applies the
    /// eased value every frame, and on reaching its duration applies the end value, fires onComplete and becomes
    /// inactive. It is killed silently if its target is destroyed.
    /// </summary>
    public abstract class Tween
    {
        public TweenCallback onComplete;

        internal Ease ease = Ease.OutQuad;
        internal bool active = true, complete;
        private readonly UnityEngine.Object target;
        private readonly float duration;
        private readonly Action begin;
        private readonly Action<float> apply;
        private float elapsed;
        private bool started;

        internal Tween(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            this.apply = apply;
            UnityAsync.FrameLoop.Run(Step);
        }

        private bool Step()
        {
            if (!active) return true;
            if (target == null) { active = false; return true; }
            Start();
            elapsed += Time.deltaTime;
            float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            if (t < 1) { apply(Evaluate(ease, t)); return false; }
            Complete();
            return true;
        }

        private void Start()
        {
            if (started) return;
            started = true;
            begin();
        }

        internal void Complete()
        {
            Start();
            apply(1);
            complete = true;
            active = false;
            onComplete?.Invoke();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease) {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1) / 2;
                default: return t * (2 - t); // OutQuad, DOTween's default ease
            }
        }
    }

    /// <summary>A tween of one value from its current value to an end value.</summary>
    public class Tweener : Tween
    {
        internal Tweener(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
            : base(target, duration, begin, apply) { }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return tween;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>False once the tween has completed or been killed.</summary>
        public static bool IsActive(this Tween tween) => tween.active;

        /// <summary>True once the tween has reached its end.</summary>
        public static bool IsComplete(this Tween tween) => tween.complete;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return new Tweener(target, duration, () => from = target.position,
                e => target.position = from + (endValue - from) * e);
        }
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.color.a, e => {
                Color color = target.color;
                color.a = from + (endValue - from) * e;
                target.color = color;
            });
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0;
            return new Tweener(target, duration, () => from = target.alpha,
                e => target.alpha = from + (endValue - from) * e);
        }
    }
}
