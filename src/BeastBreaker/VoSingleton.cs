using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// Scene singleton: the instance registers itself as I in Awake and is forgotten when it is
    /// destroyed, so I is null whenever no live instance exists.
    /// </summary>
    public class VoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        // A destroyed instance compares equal to null, so I is null even if OnDestroy was not run.
        public static T I => instance != null ? instance : null;

        public virtual void Awake()
        {
            instance = this as T;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
