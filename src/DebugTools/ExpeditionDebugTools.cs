/*
 * Toggles a debug panel with a bound input action. The first press instantiates the view
 * controller prefab as a child of this object and hands it five freshly built tools; the next
 * press destroys the panel and clears the reference, so each reopening starts with new tool
 * instances. Enable and disable of the action follow the component's own enable state.
 */
using BeastBreaker.AssetManagement;
using BeastBreaker.Data;
using BeastBreaker.DebugTools.Tools;
using BeastBreaker.Expedition;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;

namespace BeastBreaker.DebugTools
{
    public class ExpeditionDebugTools : MonoBehaviour
    {
        [SerializeField] private DebugToolViewController viewControllerPrefab;
        [SerializeField] private InputAction debugKey;
        
        private DebugToolViewController viewController;

        private void Awake()
        {
            // Subscribed once in Awake, not in OnEnable, so repeated enable and disable cycles
            // never stack duplicate handlers on the action.
            debugKey.performed += OnKeyPressed;
        }

        private void OnEnable()
        {
            debugKey.Enable();
        }

        private void OnDisable()
        {
            debugKey.Disable();
        }

        private void OnKeyPressed(InputAction.CallbackContext context)
        {
            if (viewController == null)
            {
                viewController = Instantiate(viewControllerPrefab, transform, false);
                DebugTool[] tools = new DebugTool[]
                {
                    new SetMaterials(viewController),
                    new RevealMap(viewController),
                    new SwitchCompanion(viewController),
                    new ReactivateCompanion(viewController),
                    new FreezeBeast(viewController)
                };
                viewController.Initialize(tools);
            }
            else
            {
                Destroy(viewController.gameObject);
                // Cleared by hand because Destroy is deferred to the end of the frame, so the next
                // press reliably takes the create branch.
                viewController = null;
            }
        }
    }
}
