/*
 * Drives the in-game debug panel and the test-setup entry point in a built scene. Each instance
 * points Application.persistentDataPath at its own temp folder, so autosave files can be checked;
 * Dispose restores the old path and deletes the folder before the base class disposes the scene.
 * Most tests start the forest region with three companions, play through the opening dialogue,
 * open the panel with the debug key and press a tool by name. Tools that need a choice list
 * options as choiceButtons, and Choose clicks one, settles the scene and plays any resulting
 * dialogue.
 */
using System;
using System.IO;
using System.Linq;
using BeastBreaker.Data;
using BeastBreaker.DebugTools;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using BeastBreaker.Expedition.Companions;
using BeastBreaker.Save;
using Galnefen;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BeastBreaker.Tests
{
    public class DebugToolTests : SceneTest, IDisposable
    {
        /// <summary>
        /// The GUID in N format gives each test instance a unique folder, so runs never read each
        /// other's autosaves. Nothing creates the folder here, so Dispose deletes it only if
        /// something wrote into it.
        /// </summary>
        readonly string savePath = Path.Combine(Path.GetTempPath(), "bb-debug-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the path before it
        /// is replaced.
        /// </summary>
        readonly string oldPath = Application.persistentDataPath;
        string autosave => Path.Combine(savePath, SaveSystem.trackingAutosaveFile);

        public DebugToolTests() => Application.persistentDataPath = savePath;

        /// <summary>
        /// Because the class lists IDisposable itself, the interface call maps to this method
        /// rather than the base one. That is why it must chain to base.Dispose after cleaning up.
        /// </summary>
        public new void Dispose()
        {
            Application.persistentDataPath = oldPath;
            if (Directory.Exists(savePath)) Directory.Delete(savePath, true);
            base.Dispose();
        }

        RegionViewController rvc => scene.rvc;
        /// <summary>
        /// Looked up afresh on every read, so once the panel closes it yields null, as the first
        /// test asserts.
        /// </summary>
        DebugToolViewController panel => scene.debugTools.Get<DebugToolViewController>("viewController");

        void Start()
        {
            StartRegion("forest", "Mossy Hollow", companions: new[] { "granny", "alchemilla", "poppy" });
            Talk();
        }

        void Talk()
        {
            // Confirms at most 20 times while dialogue plays. The cap stops a dialogue that never
            // ends from hanging the test, though it can leave that dialogue running.
            for (int i = 0; i < 20 && rvc.dialogueController.isPlayingDialogue; i++) scene.Confirm();
        }

        /// <summary>
        /// The debug key toggles the panel, so each tool run opens it before pressing.
        /// </summary>
        void Run(string tool) { scene.Debug(); scene.Press(tool); }

        /// <summary>
        /// Single throws when no button, or more than one, has the name, so a wrong or missing
        /// option fails at once.
        /// </summary>
        void Choose(string name) { panel.choiceButtons.Single(b => b.name == name).Click(); scene.Settle(); Talk(); }

        /// <summary>
        /// Names on every companion button in the scene, in whatever order the search returns them.
        /// </summary>
        string[] Shown() => Object.FindObjectsOfType<CompanionButtonView>().Select(b => b.nameStringEvent.text).ToArray();

        [Fact]
        public void TheDebugKeyOpensThePanelWithTheFiveToolsAndClosesIt()
        {
            Start();
            scene.Debug();
            // Only buttons parented directly to the panel count, and they must appear in this
            // order.
            Assert.Equal(new[] { "Set Materials", "Reveal Map", "Switch Companion", "Reactivate Companion", "Freeze Beast" },
                scene.ActiveButtons().Where(b => b.transform.parent == panel.transform).Select(b => b.name));
            scene.Debug();
            // Pressing the key again closes the panel and removes its controller from the whole
            // scene.
            Assert.Null(panel);
            Assert.Empty(Object.FindObjectsOfType<DebugToolViewController>());
        }

        [Fact]
        public void SetMaterialsTakesATypedNumberAndRefusesOtherText()
        {
            Start();
            Run("Set Materials");
            Assert.True(panel.isValuePopupOpen);
            // A null result means the text was refused. The popup stays open and the materials
            // stay at 0.
            Assert.Null(scene.Type("lots"));
            Assert.True(panel.isValuePopupOpen);
            Assert.Equal(0, rvc.stats.materials.amount);
            scene.Type("7");
            Assert.False(panel.isValuePopupOpen);
            Assert.Equal(7, rvc.stats.materials.amount);
        }

        [Fact]
        public void RevealMapRevealsEveryCell()
        {
            Start();
            Run("Reveal Map");
            // Revealing can start dialogue, which must end and settle before every cell is
            // checked.
            Talk();
            scene.Settle();
            Assert.All(rvc.region.allCells, c => Assert.True(c.isVisible));
        }

        [Fact]
        public void SwitchCompanionSwapsTheChosenSlotForAnyLabelledCompanion()
        {
            Start();
            Run("Switch Companion");
            // The first choice lists the party in slot order. Picking Granny then lists
            // replacements, including Mallow, who is not in the party.
            Assert.Equal(new[] { "Granny", "Alchemilla", "Poppy" }, panel.choiceButtons.Select(b => b.name));
            Choose("Granny");
            Assert.Contains("Mallow", panel.choiceButtons.Select(b => b.name));
            Choose("Jonquil");
            // Jonquil takes Granny's first slot, and the other slots keep their order.
            Assert.Equal(new[] { "Jonquil", "Alchemilla", "Poppy" }, rvc.chosenCompanions.Select(c => c.displayName));
            // Sorted because FindObjectsOfType does not guarantee an order.
            Assert.Equal(new[] { "Alchemilla", "Jonquil", "Poppy" }, Shown().OrderBy(n => n));
            Assert.Empty(panel.choiceButtons);
            Assert.Empty(Object.FindObjectsOfType<Granny>());
            var region = rvc.region;
            var here = region.GetCell(rvc.avatarCoords);
            // The target is hidden and at least 3 cells away, so a reveal there can be told apart
            // from what the avatar already sees.
            var cell = NearestFree(c => region.GetDistance(c.coords, here.coords) >= 3 && !c.isVisible);
            scene.Press("Jonquil");
            scene.Click(cell.coords);
            Talk();
            // Using Jonquil reveals the cell and its neighbours, marks her slot used and leaves
            // the avatar where it stood.
            Assert.All(cell.neighbors.Append(cell), c => Assert.True(c.isVisible));
            Assert.True(rvc.chosenCompanions[0].wasUsed);
            Assert.Equal(here.coords, rvc.avatarCoords);
        }

        [Fact]
        public void SwitchingOutTheCompanionWhosePromptIsOpenFreesTheMap()
        {
            Start();
            // Granny's prompt is opened before she is switched out, so the later click tests
            // whether that stale prompt still holds the map.
            scene.Press("Granny");
            Run("Switch Companion");
            Choose("Granny");
            Choose("Jonquil");
            var cell = NearestFree();
            scene.Click(cell.coords);
            Talk();
            // The avatar moves to the clicked cell, and nothing in the printed output contains an
            // error tag.
            Assert.Equal(cell.coords, rvc.avatarCoords);
            Assert.DoesNotContain("[error]", printed.ToString());
        }

        [Fact]
        public void ReactivateCompanionMakesAUsedCompanionUsableAgain()
        {
            Start();
            var poppy = rvc.companions.companions.Single(c => c.displayName == "Poppy");
            scene.Press("Poppy");
            // Using Poppy on an empty neighbour is enough to mark her used.
            scene.Click(rvc.region.GetCell(rvc.avatarCoords).neighbors.First(c => c.regionObject == null).coords);
            Talk();
            Assert.True(poppy.wasUsed);
            Run("Reactivate Companion");
            Choose("Poppy");
            Assert.False(poppy.wasUsed);
            // Her button must become usable again, not just her data flag.
            Assert.True(Object.FindObjectsOfType<CompanionButtonView>().Single(b => b.nameStringEvent.text == "Poppy").Get<ToggleButton>("button").isUsable);
        }

        [Fact]
        public void FreezeBeastStopsTheBeastUntilUnfrozen()
        {
            Start();
            Run("Freeze Beast");
            Choose("Freeze");
            Assert.True(rvc.beast.isFrozen);
            var at = rvc.beast.coords;
            // Moves the avatar one free step. The beast must keep its coordinates while frozen.
            scene.Click(rvc.region.GetCell(rvc.avatarCoords).neighbors.First(c => c.regionObject == null).coords);
            Talk();
            Assert.Equal(at, rvc.beast.coords);
            scene.Press("Freeze Beast");
            Choose("Unfreeze");
            Assert.False(rvc.beast.isFrozen);
        }

        /// <summary>
        /// One case fixes a location with conditions locked, and the other leaves the location open
        /// with conditions unlocked.
        /// </summary>
        [Theory]
        [InlineData("Thornwood Edge", false)]
        [InlineData(null, true)]
        public void TestSetupStartsAPresetRegionWithoutAutosave(string location, bool conditions)
        {
            // The keys only stage the setup; nothing starts until the Test Setup GUI button is
            // pressed.
            StartRegion(testSetup: new TestSetupKeys { biome = "forest", beast = "mossback", armor = "leather", location = location,
                companions = new[] { "poppy" }, weapons = new[] { "sword", "bow" }, conditions = conditions });
            var avatar = GlobalGameData.I.avatarData;
            Assert.True(scene.PressGui("Test Setup"));
            Talk();
            // Compared with == rather than Assert.Null, so Unity's overloaded equality reports a
            // destroyed component as null.
            Assert.True(scene.testSetup == null);
            // The setup builds fresh avatar data instead of editing the old object.
            Assert.NotSame(avatar, GlobalGameData.I.avatarData);
            avatar = GlobalGameData.I.avatarData;
            Assert.Equal(new[] { "Poppy" }, avatar.selectedCompanions.Select(c => c.displayName));
            Assert.Equal(new[] { "Sword", "Bow" }, avatar.equipment.equippedWeapons.Select(w => w.name));
            Assert.Equal("Leather", avatar.equipment.armor.name);
            Assert.Equal(conditions, avatar.unlockedConditions);
            // Unlocked conditions raise recon max from 1 to 3.
            Assert.Equal(conditions ? 3 : 1, rvc.stats.recon.max);
            Assert.Contains(rvc.expeditionData.biome, avatar.currentBiomes);
            Assert.Same(rvc.expeditionData, GlobalGameData.I.selectedExpedition);
            if (location != null) Assert.Equal(location, rvc.expeditionData.locationName);
            else Assert.Contains(rvc.expeditionData.locationName, rvc.expeditionData.biome.locationNames);
            Assert.True(scene.hasStarted);
            // Starting through test setup writes no autosave.
            Assert.False(File.Exists(autosave));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ANormalStartAutosavesButNotRightAfterLoadingASave(bool justLoadedSave)
        {
            // Builds the scene without a region and hands it SceneData directly, the way a scene
            // transition would.
            scene = SceneSetup.Build();
            var biome = SceneSetup.Load<BiomeData>("biome/forest");
            var expedition = new ExpeditionData { biome = biome, locationName = "Old Root Clearing",
                beast = new BeastData(SceneSetup.Load<BeastIdentity>(SceneSetup.defaultBeastKey), biome.maxBeastLevel) };
            rvc.OnReceivedData(new SceneData(expedition, new SceneTransitioner.SceneTransitionMetadata { justLoadedSave = justLoadedSave }));
            scene.Settle();
            Assert.True(scene.hasStarted);
            // The autosave exists only when the scene was not just loaded from a save, and then it
            // holds the quoted location name.
            Assert.Equal(!justLoadedSave, File.Exists(autosave));
            if (!justLoadedSave) Assert.Contains("\"Old Root Clearing\"", File.ReadAllText(autosave));
        }

        [Fact]
        public void TestSetupRemovesItselfWhenSceneDataArrives()
        {
            StartRegion(testSetup: new TestSetupKeys { biome = "forest", beast = "mossback", armor = "leather", weapons = new[] { "sword" } });
            // When scene data arrives, the pending test setup removes itself, and the region takes
            // its location from that data instead.
            scene.StartRegion("forest");
            Assert.True(scene.testSetup == null);
            Assert.Equal("Mossy Hollow", rvc.expeditionData.locationName);
        }
    }
}
