/*
 * Draws an on-screen button that starts a test expedition. It builds a fresh game from
 * inspector-assigned companions, weapons, armor, beast and biome, then hands the expedition
 * straight to the region view controller, flagged to skip autosave. The component removes itself
 * after running. It also removes itself when it receives scene data through ISceneDataReceiver, so
 * the button only stays while no scene data has arrived.
 */
using BeastBreaker.Data;
using BeastBreaker.Data.Equipment;
using UnityEngine;
using UnityEngine.UI;
using Galnefen;

namespace BeastBreaker.Expedition
{
    public class TestSetup : MonoBehaviour, ISceneDataReceiver
    {
        public class TestSetupData
        {
            /// <summary>
            /// Sent alongside the expedition in SceneData. Execute sets it to true.
            /// </summary>
            public bool shouldSkipAutosave = false;
        }

        [SerializeField]
        string overrideSeed = "Main Aqueduct Promontory";

        [SerializeField]
        private RegionViewController regionViewController = default;

        [SerializeField]
        private CompanionData[] companions = default;

        [SerializeField]
        private ArmorSetData armor = default;

        [SerializeField]
        private Weapon[] weapons = default;
        
        [SerializeField]
        private BeastIdentity beastIdentity = default;

        [SerializeField]
        private BiomeData biomeData = default;

        [SerializeField]
        private bool forceBeastConditions = default;

        private void OnGUI()
        {
            // The button is 300 by 150 pixels, centred horizontally, with its top 200 pixels above
            // the bottom edge. OnGUI draws it on every GUI pass until the component is destroyed.
            if (GUI.Button(new Rect(Screen.width / 2 - 150, Screen.height - 200, 300, 150), "Test Setup"))
            {
                Execute();
            }
        }

        private void Execute()
        {
            // Runs first, so everything added below goes onto the new avatar data.
            GlobalGameData.I.NewGame();
            if (forceBeastConditions == true)
            {
                GlobalGameData.I.avatarData.unlockedConditions = true;   
            }
            GlobalGameData.I.avatarData.selectedCompanions.AddRange(companions);
            // The weapons array needs at least one entry. Its first weapon's type becomes the
            // selected weapon.
            GlobalGameData.I.avatarData.equipment.selectedWeapon = weapons[0].weaponType;
            foreach(var weapon in weapons) GlobalGameData.I.avatarData.equipment.EquipWeapon(weapon, 0);
                 
            GlobalGameData.I.avatarData.equipment.EquipArmor(armor);

            // Prevents the same biome being listed twice.
            if (GlobalGameData.I.avatarData.currentBiomes.Contains(biomeData) == false)
            {
                GlobalGameData.I.avatarData.currentBiomes.Add(biomeData);
            }


            var expeditionData = new ExpeditionData()
            {
                beast = new BeastData(beastIdentity, biomeData.maxBeastLevel),
                biome = biomeData,
                locationName = overrideSeed != "" ? overrideSeed : biomeData.locationNames.PickRandom()
            };

            GlobalGameData.I.selectedExpedition = expeditionData;

            var sceneData = new SceneData(expeditionData, new TestSetupData()
            {
                shouldSkipAutosave = true
            });

            regionViewController.OnReceivedData(sceneData);

            // Only this component is destroyed, not its GameObject.
            Destroy(this);
        }

        public void OnReceivedData(SceneData data)
        {
            Destroy(this);
        }
    }
}
