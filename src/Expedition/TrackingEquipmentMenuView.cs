/*
 * Shows the equipped gear and turns input into two events for its controller. onContinue comes
 * from the close button or the cancel button. onInspect carries the Equipment behind the selected
 * toggle when the inspect action fires. isFocused becomes true only after Focus has waited two
 * frames and rebuilt the toggle list.
 */
using System;
using System.Threading.Tasks;
using BeastBreaker.Data.Equipment;
using BeastBreaker.Shared;
using BeastBreaker.UI.WeaponSelection;
using UnityEngine;
using UnityAsync;
using Galnefen;

namespace BeastBreaker.Expedition
{
    public class TrackingEquipmentMenuView : OpenCloseView
    {
        public Action onContinue;
        public Action<Equipment> onInspect;
        public ToggleButtonGroup buttonGroup;
        public EquipGridView equipGrid;
        public ArmorView armorView;
        public ToggleButton closeButton;
        public string inspectAction = "UI/Inspect";
        
        private bool isFocused;

        protected override void OnEnable()
        {
            base.OnEnable();
            closeButton.onConfirm += OnClose;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            closeButton.onConfirm -= OnClose;
        }

        private void Update()
        {
            // Cancel closes only while the view is open and focused; after a close, the inspect
            // check is skipped for this frame.
            if (isOpen && isFocused && GalnefenInput.I.IsCancelButtonDown())
            {
                OnClose();
                return;
            }

            if (buttonGroup.isFocused && GalnefenInput.I.IsActionTriggered(inspectAction))
            {
                // The selected toggle is checked for a weapon view first, then an armor view; a
                // toggle holding neither raises nothing.
                var rootObj  = buttonGroup.selectedToggle.gameObject;
                var weapon  = rootObj.GetComponent<WeaponView>();
                var armor   = rootObj.GetComponent<ArmorView>();

                if (weapon != null)
                {
                    OnInspect(weapon.weapon);
                }
                else if (armor != null)
                {
                    OnInspect(armor.armor.data);
                }
            }
        }

        public void LoadEquipment()
        {
            equipGrid.ShowEquipped();

            armorView.Show(ArmorSetDataInstance.GetCurrent(GlobalGameData.I.avatarData.equipment), false);
        }

        public async Task Focus()
        {
            // Registers the group for pending focus with priority 99, then waits two updates
            // before building the sorted toggle list and marking the view focused. LoseFocus
            // undoes the registration and the flag.
            ToggleButtonGroup.RegisterPendingFocus(buttonGroup, 99);

            await Await.NextUpdate();
            await Await.NextUpdate();
            
            buttonGroup.BuildSortedToggleList();
            
            isFocused = true;
        }

        public void LoseFocus()
        {
            buttonGroup.LoseFocus(true);
            ToggleButtonGroup.UnregisterPendingFocus(buttonGroup);
            isFocused = false;
        }

        private void OnInspect(Equipment equipment)
        {
            onInspect?.Invoke(equipment);
        }

        private void OnClose()
        {
            onContinue?.Invoke();
        }
    }
}
