using BeastBreaker.Data;
using Galnefen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BeastBreaker.UI
{
    /// <summary>
    /// Base of views that show a tooltip while their ToggleButton is selected or hovered. The shown
    /// text is held in `tooltip` (null while hidden); GetTooltipDetails returning null shows none.
    /// </summary>
    public abstract class ShowTooltipWhenSelected : MonoBehaviour, IPointerEnterHandler
    {
        public string tooltip;

        protected ToggleButton button;

        protected virtual void Awake()
        {
            button = GetComponent<ToggleButton>();
        }

        protected virtual void OnEnable()
        {
            button.onToggle += OnToggle;
        }

        protected virtual void OnDisable()
        {
            button.onToggle -= OnToggle;
            OnDeselected();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            OnSelected();
        }

        public void OnSelected()
        {
            var details = GetTooltipDetails();
            tooltip = details == null ? null : $"{details.title}: {details.description}";
        }

        public void OnDeselected()
        {
            tooltip = null;
        }

        protected abstract TooltipDetail GetTooltipDetails();

        private void OnToggle(bool isOn)
        {
            if (isOn) OnSelected();
            else OnDeselected();
        }
    }
}
