/*
 * Keeps at most one RegionObject parented under this transform at its local origin. Setting a new
 * object first unparents and deactivates the old one; passing null only clears it.
 */
using UnityEngine;

namespace BeastBreaker.Expedition
{
    public class RegionObjectView : MonoBehaviour
    {
        private RegionObject regionObject;

        public void SetObject(RegionObject obj)
        {
            if (regionObject != null)
            {
                regionObject.transform.SetParent(null);
                regionObject.gameObject.SetActive(false);
            }

            regionObject = obj;

            if (regionObject != null)
            {
                regionObject.transform.SetParent(transform);
                regionObject.transform.localPosition = Vector3.zero;
                regionObject.gameObject.SetActive(true);
            }
        }
    }
}
