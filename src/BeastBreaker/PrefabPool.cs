using System.Collections.Generic;
using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// Copies of one prefab under this transform. Spawn reuses an inactive copy or instantiates a
    /// new one; DespawnAll deactivates every copy for reuse. A spawned copy moves to the end of
    /// the children, so the sibling order is the spawn order.
    /// </summary>
    public class PrefabPool : MonoBehaviour
    {
        public Component prefab;

        private readonly List<GameObject> instances = new List<GameObject>();

        public T Spawn<T>() where T : Component
        {
            instances.RemoveAll(x => x == null);

            GameObject instance = instances.Find(x => !x.activeSelf);
            if (instance == null)
            {
                instance = Instantiate(prefab.gameObject, transform, false);
                instances.Add(instance);
            }

            instance.transform.SetAsLastSibling();
            instance.SetActive(true);
            return instance.GetComponent<T>();
        }

        public void DespawnAll()
        {
            foreach (GameObject instance in instances)
            {
                if (instance != null) instance.SetActive(false);
            }
        }
    }
}
