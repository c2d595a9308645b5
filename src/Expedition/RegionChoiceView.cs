/*
 * Shows one of three prompt layouts for meeting the Beast and turns button confirms into
 * RegionChoice values sent through onMakeChoice. Each Show method picks which choice objects are
 * active, sets the headers where it uses them and plays the display sound; opening and closing
 * come from the OpenCloseView base. Button handlers are attached in OnEnable and removed in
 * OnDisable, so confirms reach onMakeChoice only while the view is enabled.
 */
using System;
using UnityEngine;
using Galnefen;
using Galnefen.Localization;

namespace BeastBreaker.Expedition
{
    public class RegionChoiceView : OpenCloseView
    {
        /// <summary>
        /// Raised once per confirmed button; with no subscriber the choice is dropped.
        /// </summary>
        public Action<RegionChoice> onMakeChoice;
        
        public GameObject avoidChoice;
        public GameObject sneakChoice;
        public GameObject ambushChoice;
        public GameObject notYetChoice;

        public ToggleButton avoidButton;
        public ToggleButton sneakButton;
        public ToggleButton ambushButton;
        public ToggleButton notYetButton;
        public ToggleButtonGroup toggleButtonGroup;

        [Header("Sounds")] 
        [FMODUnity.EventRef] public string displaySound;
        [FMODUnity.EventRef] public string chooseAmbushSound;
        [FMODUnity.EventRef] public string chooseRunSound;
        
        [Header("Header")] 
        public TextView header1;
        public TextView header2;
        /// <summary>
        /// The Show methods pick these texts: the first header by who started the encounter, the
        /// second by the kind of prompt.
        /// </summary>
        public string playerHeaderText = "You approach the Beast.";
        public string beastHeaderText = "You cross paths with the Beast.";
        public string sneakSubheaderText = "It does not see you.";
        public string ambushSubheaderText = "It charges at you!";

        protected override void OnEnable()
        {
            base.OnEnable();
            avoidButton.onConfirm += OnClickAvoid;
            sneakButton.onConfirm += OnClickSneak;
            ambushButton.onConfirm += OnClickAmbush;
            notYetButton.onConfirm += OnClickNotYet;
            // Registered here and unregistered in OnDisable, so the group is listed for focus only
            // while the view is enabled.
            ToggleButtonGroup.RegisterPendingFocus(toggleButtonGroup);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            avoidButton.onConfirm -= OnClickAvoid;
            sneakButton.onConfirm -= OnClickSneak;
            ambushButton.onConfirm -= OnClickAmbush;
            notYetButton.onConfirm -= OnClickNotYet;
            ToggleButtonGroup.UnregisterPendingFocus(toggleButtonGroup);
        }

        public void ShowSneakChoice(bool initiatedByPlayer)
        {
            // The sneak layout offers both the avoid and sneak buttons and hides the other two.
            avoidChoice.SetActive(true);
            sneakChoice.SetActive(true);
            ambushChoice.SetActive(false);
            notYetChoice.SetActive(false);
            header1.SetString(initiatedByPlayer ? playerHeaderText : beastHeaderText);
            header2.SetString(sneakSubheaderText);
            SoundController.I.PlayOneShot(displaySound);
        }
        
        public void ShowAmbushChoice(bool initiatedByPlayer)
        {
            // The ambush layout offers only the ambush button, so Ambush is the only choice that
            // can arrive.
            avoidChoice.SetActive(false);
            sneakChoice.SetActive(false);
            ambushChoice.SetActive(true);
            notYetChoice.SetActive(false);
            header1.SetString(initiatedByPlayer ? playerHeaderText : beastHeaderText);
            header2.SetString(ambushSubheaderText);
            SoundController.I.PlayOneShot(displaySound);
        }
        
        public void ShowNotYet()
        {
            // The headers are not set here, so they keep the text from the last sneak or ambush
            // prompt.
            avoidChoice.SetActive(false);
            sneakChoice.SetActive(false);
            ambushChoice.SetActive(false);
            notYetChoice.SetActive(true);
            SoundController.I.PlayOneShot(displaySound);
        }

        private void OnClickAvoid()
        {
            // Avoid and not-yet confirms share the run sound, and both report RegionChoice.Avoid.
            SoundController.I.PlayOneShot(chooseRunSound);
            onMakeChoice?.Invoke(RegionChoice.Avoid);
        }

        private void OnClickNotYet()
        {
            SoundController.I.PlayOneShot(chooseRunSound);
            onMakeChoice?.Invoke(RegionChoice.Avoid);
        }

        private void OnClickSneak()
        {
            // Sneak and ambush confirms share the ambush sound.
            SoundController.I.PlayOneShot(chooseAmbushSound);
            onMakeChoice?.Invoke(RegionChoice.SneakAttack);
        }
        
        private void OnClickAmbush()
        {
            SoundController.I.PlayOneShot(chooseAmbushSound);
            onMakeChoice?.Invoke(RegionChoice.Ambush);
        }
    }
}
