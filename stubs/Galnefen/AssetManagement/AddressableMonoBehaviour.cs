// Stand-in for the game maker's framework (Galnefen.AssetManagement): base class of behaviours
// that are loaded through Addressables. It declares no Awake, so subclasses define their own.
using UnityEngine;

namespace Galnefen.AssetManagement
{
    public class AddressableMonoBehaviour : MonoBehaviour
    {
    }
}
