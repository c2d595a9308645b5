using System;
using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// How a camera shake feels. Zero values fall back to a short light shake.
    /// </summary>
    [Serializable]
    public struct ShakeDefinition
    {
        public float duration;
        public float amplitude;
        public float frequency;
    }

    /// <summary>
    /// Shakes its own transform: each frame the previous offset is taken back and a new one,
    /// fading out over the shake's duration, is added, so other movement of the transform is kept.
    /// </summary>
    public class CameraShaker : MonoBehaviour
    {
        public Vector3 offset { get; private set; }

        private float duration;
        private float timeLeft;
        private float amplitude;
        private float frequency;

        public void Shake(ShakeDefinition definition, float intensity)
        {
            duration   = definition.duration > 0f ? definition.duration : 0.25f;
            amplitude  = (definition.amplitude > 0f ? definition.amplitude : 5f) * intensity;
            frequency  = definition.frequency > 0f ? definition.frequency : 25f;
            timeLeft   = duration;
        }

        private void Update()
        {
            Vector3 next = Vector3.zero;
            if (timeLeft > 0f)
            {
                timeLeft -= Time.deltaTime;
                float fade = Mathf.Clamp01(timeLeft / duration);
                float phase = (duration - timeLeft) * frequency;
                next = new Vector3(MathF.Sin(phase * MathF.Tau), MathF.Cos(phase * 4.712389f), 0f) * (amplitude * fade);
            }
            if (next.x == offset.x && next.y == offset.y) return;
            transform.localPosition = transform.localPosition - offset + next;
            offset = next;
        }
    }
}
