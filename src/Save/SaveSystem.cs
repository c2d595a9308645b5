/*
 * Gathers the avatar data and the selected expedition from GlobalGameData into plain save classes,
 * turning each asset into its name, and writes them as indented JSON to autosave_tracking.json in
 * the persistent data folder, replacing any earlier file. All the work is synchronous: the
 * returned task is already complete, and an I/O or serialization error is thrown by the call
 * itself rather than carried by the task.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using BeastBreaker.Data;
using UnityEngine;

namespace BeastBreaker.Save
{
    /// <summary>
    /// Writes save files under Application.persistentDataPath. Assets are saved by name.
    /// </summary>
    public class SaveSystem : VoSingleton<SaveSystem>
    {
        public const string trackingAutosaveFile = "autosave_tracking.json";

        public string trackingAutosavePath => Path.Combine(Application.persistentDataPath, trackingAutosaveFile);

        /// <summary>
        /// These are public get/set properties because System.Text.Json writes public properties by
        /// default, not fields. No naming policy is set, so the JSON keys are these names exactly
        /// as written.
        /// </summary>
        private class AvatarSave
        {
            public bool unlockedConditions { get; set; }
            public List<string> selectedCompanions { get; set; }
            public List<string> upgradedCompanions { get; set; }
            public List<string> currentBiomes { get; set; }
            public string selectedWeapon { get; set; }
            public List<string> weapons { get; set; }
            public string armor { get; set; }
        }

        private class ExpeditionSave
        {
            public string biome { get; set; }
            public string locationName { get; set; }
            public string beast { get; set; }
            /// <summary>
            /// This is 0 when the expedition has no beast.
            /// </summary>
            public int beastLevel { get; set; }
            public string quest { get; set; }
            public int cluesFound { get; set; }
        }

        private class TrackingSave
        {
            public AvatarSave avatar { get; set; }
            public ExpeditionSave expedition { get; set; }
        }

        /// <summary>
        /// Saves the avatar data and the selected expedition before a tracking region starts.
        /// </summary>
        public Task AutosaveTracking()
        {
            // The avatar, its companion and biome lists and its equipped weapons must all be
            // non-null, or Select throws. Armor may be missing and is then written as null.
            var avatar = GlobalGameData.I.avatarData;
            var expedition = GlobalGameData.I.selectedExpedition;
            var save = new TrackingSave
            {
                avatar = new AvatarSave
                {
                    unlockedConditions = avatar.unlockedConditions,
                    selectedCompanions = avatar.selectedCompanions.Select(x => x.name).ToList(),
                    upgradedCompanions = avatar.upgradedCompanions.Select(x => x.name).ToList(),
                    currentBiomes = avatar.currentBiomes.Select(x => x.name).ToList(),
                    selectedWeapon = avatar.equipment.selectedWeapon.ToString(),
                    weapons = avatar.equipment.equippedWeapons.Select(x => x.name).ToList(),
                    armor = avatar.equipment.armor?.name
                },
                expedition = expedition == null ? null : new ExpeditionSave
                {
                    biome = expedition.biome?.name,
                    locationName = expedition.locationName,
                    beast = expedition.beast?.identity?.name,
                    beastLevel = expedition.beast?.level ?? 0,
                    quest = expedition.quest?.name,
                    cluesFound = expedition.cluesFound
                }
            };
            // This does nothing when the folder already exists; it is needed before the first
            // write.
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(trackingAutosavePath, JsonSerializer.Serialize(save, new JsonSerializerOptions { WriteIndented = true }));
            Debug.Log("Tracking autosave written to " + trackingAutosavePath);
            return Task.CompletedTask;
        }
    }
}
