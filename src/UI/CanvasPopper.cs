using UnityEngine;

namespace BeastBreaker.UI
{
    /// <summary>
    /// Punch animation: Pop scales the object up at once, then it eases back to its own scale.
    /// </summary>
    public class CanvasPopper : MonoBehaviour
    {
        [SerializeField] private float popScale = 1.2f;
        [SerializeField] private float duration = .2f;

        private Vector3 restScale;
        private float time = -1;

        private void Awake()
        {
            restScale = transform.localScale;
        }

        public void Pop()
        {
            time = 0;
            transform.localScale = restScale * popScale;
        }

        private void Update()
        {
            if (time < 0) return;
            time += Time.deltaTime;
            float t = Mathf.Clamp01(time / duration);
            transform.localScale = restScale * Mathf.Lerp(popScale, 1, t);
            if (t >= 1) time = -1;
        }
    }
}
