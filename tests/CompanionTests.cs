/*
 * Runs xUnit tests of the region companions. Each test starts a region scene with the chosen
 * companions, drives it through the scene helper's button presses and cell clicks, and checks
 * party placement, the companion panel, prompts, and each companion's effect on cells, stats and
 * stamps. The helpers share one flow. Begin opens the "forest" region "Mossy Hollow" and runs out
 * its dialogue. Use presses a companion's button and clicks a target, and AssertUsed checks the
 * spent state. Scene state comes from SceneTest's scene field, so a target cell must be prepared
 * (object placed, seen or remembered) before Use clicks it.
 */
using System.Collections.Generic;
using System.Linq;
using BeastBreaker.Companions;
using BeastBreaker.Data;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using BeastBreaker.Expedition.Companions;
using BeastBreaker.RegionObjects;
using Galnefen;
using Galnefen.Localization;
using UnityEngine;
using Xunit;

namespace BeastBreaker.Tests
{
    public class CompanionTests : SceneTest
    {
        RegionViewController rvc => scene.rvc;
        Region region => rvc.region;
        CompanionView panel => rvc.companions.view;
        List<string> stamps => VoStampManager.I.history;
        /// <summary>
        /// A companion is selected and waiting for a target exactly when the panel's first prompt
        /// object is active in the hierarchy; most asserts on the prompt go through this.
        /// </summary>
        bool prompting => panel.promptObjects[0].activeInHierarchy;

        /// <summary>
        /// Clears the stamp history after Quiet, so any stamps made while the region opened are
        /// dropped and later asserts on stamps see only the companion's own effect.
        /// </summary>
        void Begin(params string[] companions)
        {
            StartRegion("forest", "Mossy Hollow", companions: companions);
            Quiet();
            stamps.Clear();
        }

        /// <summary>
        /// Confirms at most 20 times while dialogue plays. A dialogue that never ends stops the
        /// loop here, and the test then fails on its own asserts instead of hanging.
        /// </summary>
        void Quiet()
        {
            for (int i = 0; i < 20 && rvc.dialogueController.isPlayingDialogue; i++) scene.Confirm();
        }

        /// <summary>
        /// Single throws unless the party holds exactly one companion of type T, so this only suits
        /// tests that begin with one companion of each kind.
        /// </summary>
        T Comp<T>() where T : Companion => rvc.chosenCompanions.OfType<T>().Single();
        RegionCell Cell(Vector3Int c) => region.GetCell(c);
        RegionCell Here => Cell(rvc.avatarCoords);
        int Dist(RegionCell a, RegionCell b) => region.GetDistance(a.coords, b.coords);

        /// <summary>
        /// Asserts that the press worked and opened the prompt before the click, then runs out any
        /// dialogue the ability starts. Whether the prompt is still open afterwards is left to the
        /// caller, since valid and invalid targets differ there.
        /// </summary>
        void Use(string name, RegionCell target)
        {
            Assert.True(scene.Press(name));
            Assert.True(prompting);
            scene.Click(target.coords);
            Quiet();
        }

        /// <summary>The nearest free cell at distance d or more from the party that the party can walk to.</summary>
        RegionCell Free(int d = 2) => NearestFree(c => Dist(c, Here) >= d && Dist(c, Cell(rvc.beast.coords)) > 1);

        /// <summary>
        /// Spawns the prefab registered for the type at the cell, then settles the scene so later
        /// reads of the cell see the new object.
        /// </summary>
        RegionObject Put(RegionObjectType type, RegionCell cell)
        {
            var o = region.SpawnObject(rvc.objectPrefabs[type], cell.coords);
            scene.Settle();
            return o;
        }

        /// <summary>Lets the player see the cell, then loses sight of it (remembered).</summary>
        void Remember(RegionCell cell)
        {
            // Seen and then hidden, in this order, leaves the cell remembered but out of sight,
            // which the Alchemilla and Tempest targets need.
            cell.SetVisible(true);
            cell.SetVisible(false);
            scene.Settle();
        }

        /// <summary>Moves the party one step away; returns the new cell.</summary>
        RegionCell Leave(params RegionCell[] avoid)
        {
            // Takes an empty neighbour more than one step from the beast, preferring the one
            // within one step of the fewest avoided cells. If neighbour A is near 3 of them and B
            // near 1, B is chosen, so later "no longer shown" checks cover as many cells as
            // possible. First throws when no neighbour qualifies.
            var to = Here.neighbors.Where(c => c.regionObject == null && Dist(c, Cell(rvc.beast.coords)) > 1)
                .OrderBy(c => avoid.Count(a => Dist(a, c) <= 1)).First();
            scene.Click(to.coords);
            Quiet();
            // Fails early if the click did not actually move the party, since the callers'
            // visibility checks depend on the new position.
            Assert.Equal(to.coords, rvc.avatarCoords);
            return to;
        }

        /// <summary>
        /// A cell whose object is marked alwaysVisible does not count as shown, so visibility that
        /// comes only from such an object is ignored.
        /// </summary>
        static bool Shown(RegionCell c) => c.isVisible && !(c.regionObject != null && c.regionObject.alwaysVisible);

        /// <summary>
        /// The spent state: the companion is flagged used, the prompt is closed and no click
        /// handler is pending. Its button is found by display name (Single, so names must be
        /// unique) and must no longer be usable.
        /// </summary>
        void AssertUsed(Companion c)
        {
            Assert.True(c.wasUsed);
            Assert.False(prompting);
            Assert.Null(rvc.onClickCoords);
            var button = panel.GetComponentsInChildren<CompanionButtonView>().Single(b => b.nameStringEvent.text == c.displayName);
            Assert.False(button.GetComponent<ToggleButton>().isUsable);
        }

        [Fact]
        public void SelectedCompanionsJoinThePartyAndThePanel()
        {
            Begin("granny", "alchemilla", "poppy");
            Assert.Equal(new[] { typeof(Granny), typeof(Alchemilla), typeof(Poppy) }, rvc.chosenCompanions.Select(c => c.GetType()));
            var points = rvc.party.defaultFormation.partyPoints;
            var cellView = rvc.view.GetViewForCell(Here).transform;
            for (int i = 0; i < 3; i++)
            {
                var c = rvc.chosenCompanions[i];
                Assert.Same(rvc.party, c.character.party);
                Assert.Same(c, c.character.companion);
                Assert.Equal(rvc.avatarCoords, c.coords);
                Assert.Equal(cellView.TransformPoint(points[i]), c.character.transform.position);
            }
            var buttons = panel.GetComponentsInChildren<CompanionButtonView>();
            Assert.Equal(new[] { "Granny", "Alchemilla", "Poppy" }, buttons.Select(b => b.nameStringEvent.text));
            Assert.Equal("Read Tracks", buttons[1].abilityStringEvent.text);
            Assert.Equal("companion-alchemilla", buttons[1].icon.sprite.name);
            Assert.All(buttons, b => Assert.True(b.GetComponent<ToggleButton>().isUsable));
            // Without Mallow the third consumable slot stays hidden; the Mallow test checks that
            // it shows with her.
            Assert.False(rvc.statsView.consumableViews[2].gameObject.activeInHierarchy);
        }

        [Fact]
        public void QuestForcesOnlyUpgradedCompanions()
        {
            scene = SceneSetup.Build();
            GlobalGameData.I.avatarData.upgradedCompanions.Add(SceneSetup.Load<CompanionData>("companion/jonquil"));
            scene.SetUpAvatar(new[] { "poppy" });
            scene.StartRegion("forest", "Mossy Hollow", "veterans");
            Assert.IsType<Jonquil>(Assert.Single(rvc.chosenCompanions));
            Assert.Same(rvc.party, Comp<Jonquil>().character.party);
        }

        [Fact]
        public void PickingACompanionShowsItsPromptAndCancelReturnsTheList()
        {
            Begin("granny", "jonquil");
            Assert.True(scene.Press("Jonquil"));
            Assert.Equal("Jonquil", panel.promptHeaderStringEvent.text);
            Assert.Equal("Scout a cell and everything around it.", panel.promptFieldStringEvent.text);
            Assert.Empty(panel.GetComponentsInChildren<CompanionButtonView>());
            Assert.Same(Comp<Jonquil>(), rvc.companions.selectedCompanion);
            Assert.True(prompting);
            Assert.True(scene.Press("cancelButton"));
            Assert.False(prompting);
            Assert.Null(rvc.onClickCoords);
            Assert.False(Comp<Jonquil>().wasUsed);
            Assert.Equal(2, panel.GetComponentsInChildren<CompanionButtonView>().Count(b => b.GetComponent<ToggleButton>().isUsable));
        }

        [Theory]
        [InlineData("alchemilla", "Alchemilla")]
        [InlineData("dandy", "Dandy")]
        [InlineData("echo", "Echo")]
        [InlineData("tempest", "Tempest")]
        [InlineData("umbra", "Umbra")]
        public void AnInvalidTargetShowsTheErrorAndDeselects(string key, string name)
        {
            Begin(key);
            var party = rvc.avatarCoords;
            Use(name, Free());
            Assert.False(prompting);
            Assert.Null(rvc.onClickCoords);
            Assert.False(rvc.chosenCompanions[0].wasUsed);
            Assert.Equal(party, rvc.avatarCoords);
            Assert.Equal(party, rvc.chosenCompanions[0].coords);
            Assert.True(scene.Press(name));
        }

        [Theory]
        [InlineData("granny", "Granny", false)]
        [InlineData("cinnabar", "Cinnabar", false)]
        [InlineData("mallow", "Mallow", false)]
        [InlineData("jonquil", "Jonquil", true)]
        [InlineData("poppy", "Poppy", true)]
        public void WithoutATargetTheCompanionStaysSelectedUntilCancel(string key, string name, bool onObstacle)
        {
            Begin(key);
            var party = rvc.avatarCoords;
            var target = onObstacle ? region.allCells.First(c => c.regionObject != null && c.regionObject.blocksPath) : Free();
            Use(name, target);
            Assert.True(prompting);
            Assert.Equal(party, rvc.avatarCoords);
            scene.Press("cancelButton");
            Assert.False(rvc.chosenCompanions[0].wasUsed);
            Assert.Null(rvc.onClickCoords);
        }

        [Fact]
        public void SpeechBubblePlaysTheCompanionDialogueOnce()
        {
            Begin("poppy");
            var poppy = Comp<Poppy>();
            Assert.NotNull(poppy.dialogueScript);
            Assert.True(scene.Press("speechBubble"));
            Assert.True(rvc.dialogueController.isPlayingDialogue);
            Assert.StartsWith("Poppy:", Object.FindObjectsOfType<BeastBreaker.Dialogue.DialogueOverlayController>().Single().currentLine);
            Quiet();
            Assert.Null(poppy.dialogueScript);
            Assert.False(scene.Press("speechBubble"));
        }

        [Theory]
        [InlineData(0)] // tracks still there: recon
        [InlineData(1)] // tracks gone: "Nothing here!"
        [InlineData(2)] // every trait known: no recon
        public void AlchemillaReadsRememberedTracks(int branch)
        {
            Begin("alchemilla");
            var cell = Free();
            var tracks = Put(RegionObjectType.Tracks, cell);
            Remember(cell);
            // Destroying the tracks after they were remembered makes the player's memory stale;
            // this case expects "Nothing here!" and leaves one card in revealDeck.
            if (branch == 1) { region.DestroyObject(tracks); scene.Settle(); }
            // Drawing from revealDeck is how branch 2 reaches the state where every trait is
            // known. That case expects no stamp and an empty deck.
            if (branch == 2) rvc.revealDeck.Draw();
            Use("Alchemilla", cell);
            Assert.True(cell.isVisible);
            Assert.Equal(branch == 0 ? new[] { "Learned Element!" } : branch == 1 ? new[] { "Nothing here!" } : new string[0], stamps);
            Assert.Equal(branch == 1 ? 1 : 0, rvc.revealDeck.count);
            AssertUsed(Comp<Alchemilla>());
            // Leaving hides the cell again, so the sight Alchemilla gives lasts only while the
            // party stays.
            Leave(cell);
            Assert.False(cell.isVisible);
        }

        [Fact]
        public void CinnabarMarksAVisibleBeast()
        {
            Begin("cinnabar");
            var beastCell = Cell(rvc.beast.coords);
            beastCell.SetVisible(true);
            scene.Settle();
            Use("Cinnabar", beastCell);
            Assert.True(rvc.beast.alwaysVisible);
            var sonar = Comp<Cinnabar>().sonar;
            Assert.True(sonar.activeInHierarchy);
            Assert.Same(rvc.beast.transform, sonar.transform.parent);
            AssertUsed(Comp<Cinnabar>());
            beastCell.SetVisible(false);
            scene.Settle();
            Assert.True(beastCell.isVisible);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DandyBringsTheSettlementShopWhereCraftingCostsMaterials(bool remote)
        {
            Begin("dandy");
            rvc.stats.materials.SetAmount(5);
            var settlement = Here;
            var retinue = Comp<Dandy>().retinue.transform;
            var start = retinue.position;
            if (remote) Leave();
            Use("Dandy", settlement);
            Assert.True(rvc.recipesViewController.gameObject.activeInHierarchy);
            Assert.Equal(remote ? rvc.view.GetViewForCell(Here).transform.position : start, retinue.position);
            Assert.True(scene.Select("Root Tonic"));
            Assert.True(scene.Press("craftButton"));
            Assert.Equal(3, (int)rvc.stats.materials);
            Assert.Equal("Root Tonic", rvc.stats.consumables[0].displayName);
            Assert.True(scene.Press("backButton"));
            Assert.False(rvc.recipesViewController.gameObject.activeInHierarchy);
            Assert.Equal(remote ? rvc.view.GetViewForCell(settlement).transform.position : start, retinue.position);
            AssertUsed(Comp<Dandy>());
        }

        [Fact]
        public void EchoSeesAlongEveryLineFromACrag()
        {
            Begin("echo");
            // Picks the first path-blocking Obstacle the party can reach. The path lambda lets the
            // route end on the crag but not pass through other blocking cells.
            var crag = region.allCells.First(c => c.regionObject is Obstacle o && o.blocksPath &&
                region.GetPath(Here, c, x => x.coords == c.coords || !x.blocksPath) != null);
            // The expected cells are those Tower.GetVisibleCells returns from the crag, with
            // duplicates removed before the check.
            var lines = Tower.GetVisibleCells(region, crag.coords, true).Distinct().ToArray();
            Use("Echo", crag);
            Assert.All(lines, c => Assert.True(c.isVisible));
            AssertUsed(Comp<Echo>());
            var at = Leave(lines);
            Assert.All(lines.Where(c => Dist(c, at) > 1), c => Assert.False(Shown(c)));
        }

        [Fact]
        public void JonquilScoutsACellAndItsNeighbours()
        {
            Begin("jonquil");
            var cell = Free(3);
            var area = cell.neighbors.Append(cell).ToArray();
            Use("Jonquil", cell);
            Assert.All(area, c => Assert.True(c.isVisible));
            AssertUsed(Comp<Jonquil>());
            var at = Leave(area);
            Assert.All(area.Where(c => Dist(c, at) > 1), c => Assert.False(Shown(c)));
        }

        [Fact]
        public void PoppyGathersTheMaterialsAroundACell()
        {
            Begin("poppy");
            var cell = Free();
            Put(RegionObjectType.Material2, cell.neighbors.First(c => c.regionObject == null && c != Here));
            var area = cell.neighbors.Append(cell).ToArray();
            int sum = area.Select(c => c.regionObject).OfType<RegionObjects.Material>().Sum(m => m.materialValue);
            Use("Poppy", cell);
            Assert.Equal(new[] { $"+{sum} materials!" }, stamps);
            Assert.Equal(sum, (int)rvc.stats.materials);
            Assert.DoesNotContain(area, c => c.regionObject is RegionObjects.Material);
            AssertUsed(Comp<Poppy>());
            Assert.True(scene.Press("Poppy"));
            Assert.False(prompting);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TempestBlastsARememberedPool(bool stillThere)
        {
            Begin("tempest");
            var pool = (CorruptionPool)region.GetAllObjectsOfType(RegionObjectType.CorruptionPool).First();
            var cell = Cell(pool.coords);
            var buff = rvc.stats.beastBuffs[pool.crystalIndex];
            Remember(cell);
            if (!stillThere) { region.DestroyObject(pool); scene.Settle(); }
            Use("Tempest", cell);
            Assert.Equal(new[] { stillThere ? "Pool destroyed!" : "Too late!" }, stamps);
            Assert.True(cell.isVisible);
            Assert.Equal(stillThere, cell.regionObject is Pit);
            Assert.Equal(stillThere, buff.wasDiscovered && buff.wasDestroyed);
            var explosion = Comp<Tempest>().explosion;
            Assert.Equal(stillThere, explosion.isPlaying && explosion.transform.position == rvc.view.GetViewForCell(cell).transform.position);
            if (stillThere)
                Assert.Contains(rvc.trackingCorruptionPoolsViewController.GetComponentsInChildren<TrackingCorruptionPoolView>(),
                    v => v.Get<TextView>("label").text == "Destroyed");
            AssertUsed(Comp<Tempest>());
        }

        [Fact]
        public void UmbraLuresTheBeastOntoVisibleTracks()
        {
            Begin("umbra");
            var cell = Free();
            Put(RegionObjectType.Tracks, cell);
            cell.SetVisible(true);
            Use("Umbra", cell);
            Assert.Equal(cell.coords, rvc.beast.coords);
            Assert.Same(rvc.beast, cell.regionObject);
            AssertUsed(Comp<Umbra>());
        }

        [Theory]
        [InlineData(RegionObjectType.Material1, "consumable/root-tonic")]
        [InlineData(RegionObjectType.Material2, "consumable/berry-bomb")]
        [InlineData(RegionObjectType.Material3, "consumable/thorn-trap")]
        public void MallowCooksAVisibleMaterialIntoTheThirdSlot(RegionObjectType type, string consumable)
        {
            Begin("mallow");
            var cell = Free();
            Put(type, cell);
            cell.SetVisible(true);
            Assert.True(rvc.statsView.consumableViews[2].gameObject.activeInHierarchy);
            Use("Mallow", cell);
            var expected = SceneSetup.Load<ConsumableData>(consumable);
            Assert.Same(expected, rvc.stats.consumables[2]);
            Assert.Same(expected, rvc.statsView.consumableViews[2].Get<ConsumableData>("consumableData"));
            Assert.Null(cell.regionObject);
            AssertUsed(Comp<Mallow>());
        }
    }
}
