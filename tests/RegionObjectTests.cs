/*
 * Scene tests for objects on the generated forest region. Each test starts through MapTest.Begin,
 * which freezes the beast and confirms the opening lines. It then places or finds an object, walks
 * onto it and checks the stats, visibility, ambience flags, stamps and dialogue that follow.
 * MapTest holds shorthands over the scene's RegionViewController, so tests can read cells,
 * distances and the crafting menu without spelling out the path through rvc. Every move goes
 * through Go, which clicks and then drains the dialogue, so later assertions see the state after
 * the turn's lines have been confirmed.
 */
using System.Collections.Generic;
using System.Linq;
using BeastBreaker.Data;
using BeastBreaker.Dialogue;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using BeastBreaker.Resources;
using BeastBreaker.UI;
using Galnefen;
using UnityEngine;
using Xunit;

namespace BeastBreaker.Tests
{
    /// <summary>Helpers shared by the object, crafting and panel tests.</summary>
    public abstract class MapTest : SceneTest
    {
        /// <summary>
        /// These shorthands keep no state of their own and re-read scene.rvc on every access, so
        /// they always follow the region of the scene the current test started.
        /// </summary>
        protected RegionViewController rvc => scene.rvc;
        protected Region region => rvc.region;
        /// <summary>
        /// Looked up again from avatarCoords on each use, so after every Go it names the party's
        /// new cell.
        /// </summary>
        protected RegionCell Here => Cell(rvc.avatarCoords);
        protected RegionCell Cell(Vector3Int c) => region.GetCell(c);
        /// <summary>
        /// Distance in cells between two coordinates; tests compare it with 1 to mean "adjacent".
        /// </summary>
        protected int Dist(RegionCell a, RegionCell b) => region.GetDistance(a.coords, b.coords);
        protected List<RegionObject> All(RegionObjectType t) => region.GetAllObjectsOfType(t);
        protected BiomeTrackingData Data => rvc.expeditionData.biome.trackingData;
        protected TrackingRecipesViewController Menu => rvc.recipesViewController;
        protected bool Open => Menu.gameObject.activeInHierarchy;
        /// <summary>
        /// SingleOrDefault returns null when no prompt is active and throws when two are, so every
        /// read also checks that the four prompts exclude each other.
        /// </summary>
        protected string Prompt => new[] { "inventoryFullWarning", "settlementWarning", "costWarning", "craftPrompt" }
            .SingleOrDefault(x => Menu.Get<GameObject>(x).activeSelf);

        /// <summary>Starts in the forest with the beast frozen and the opening lines read.</summary>
        protected void Begin(string quest = null, string[] companions = null, bool conditions = false, string clues = null)
        {
            StartRegion("forest", "Mossy Hollow", quest, companions, conditions, clues);
            rvc.beast.isFrozen = true;
            Quiet();
        }

        /// <summary>Confirms the dialogue lines until none plays; returns them.</summary>
        protected List<string> Quiet()
        {
            var lines = new List<string>();
            // The cap of 20 confirmations keeps a dialogue that never ends from hanging the test,
            // and lines are gathered before each Confirm because confirming moves the overlay on
            // to the next line.
            for (int i = 0; i < 20 && rvc.dialogueController.isPlayingDialogue; i++)
            {
                // Idle overlays report a null currentLine, and those nulls are dropped.
                lines.AddRange(Object.FindObjectsOfType<DialogueOverlayController>().Select(o => o.currentLine).Where(l => l != null));
                scene.Confirm();
            }
            return lines;
        }

        protected void Go(RegionCell c)
        {
            // The click must be accepted; the lines it triggers are then confirmed, so after Go
            // the turn's dialogue is cleared.
            Assert.True(scene.Click(c.coords));
            Quiet();
        }

        /// <summary>The empty neighbour farthest from the beast.</summary>
        protected RegionCell FreeNeighbour() => Here.neighbors.Where(c => c.regionObject == null)
            .OrderByDescending(c => Dist(c, Cell(rvc.beast.coords))).First();

        protected RegionObject Put(RegionObjectType t, RegionCell c)
        {
            var o = region.SpawnObject(rvc.objectPrefabs[t], c.coords);
            // Settling before returning lets the scene process the spawn before the test acts on
            // the new object.
            scene.Settle();
            return o;
        }

        /// <summary>
        /// A cell holding an always-visible object is visible even under fog (RegionStartTests
        /// checks this), so such cells are excluded; only cells that were actually revealed count
        /// as shown.
        /// </summary>
        protected static bool Shown(RegionCell c) => c.isVisible && !(c.regionObject != null && c.regionObject.alwaysVisible);
    }

    public class RegionObjectTests : MapTest
    {
        /// <summary>
        /// Takes the last recorded sound entry that sets parameter p on the biome's ambience track
        /// and returns the text after " = ", for example "1" from "ambience &lt;track&gt; IsShop =
        /// 1". Returns null when the parameter was never set.
        /// </summary>
        string Flag(AmbienceParameter p) => Sounds().LastOrDefault(s => s.StartsWith($"ambience {rvc.expeditionData.biome.ambienceTrack} {p} = "))?.Split(" = ")[1];

        /// <summary>
        /// Walks outward from `from` in direction d until the map ends. The adjacent cell is
        /// skipped, and a sight blocker stops the ray after being yielded. With a blocker at from +
        /// 2d, only that blocker cell is yielded.
        /// </summary>
        IEnumerable<RegionCell> Ray(Vector3Int from, Vector3Int d)
        {
            // The `is RegionCell c` pattern ends the loop once GetCell returns null past the map
            // edge.
            for (int k = 1; Cell(from + d * k) is RegionCell c; k++)
            {
                if (k > 1) yield return c;
                // A blocker on the first step is never yielded, so such a ray yields nothing at
                // all.
                if (c.regionObject != null && c.regionObject.blocksSight) yield break;
            }
        }

        [Fact]
        public void MaterialStampsLeavesTheMapAndAddsItsValue()
        {
            Begin();
            var cell = FreeNeighbour();
            // The value is read before stepping on the material, because the object leaves the map
            // when collected.
            int value = ((RegionObjects.Material)Put(RegionObjectType.Material3, cell)).materialValue, gained = 0;
            rvc.stats.materials.onGain += (ResourceChangeRecord r) => { gained += r.changeAmount; };
            Go(cell);
            Assert.Contains($"+{value} materials!", VoStampManager.I.history);
            Assert.Null(cell.regionObject);
            // The total equals the single pickup, so materials start at zero after Begin; the
            // onGain handler checks the event's amounts separately from the stat.
            Assert.Equal(value, (int)rvc.stats.materials);
            Assert.Equal(value, gained);
        }

        [Fact]
        public void SettlementHoldsTheTurnWhileItsShopIsOpenReopensOnReClickAndFlagsTheShop()
        {
            Begin();
            // The party starts on the settlement, so the starting cell is the camp.
            var camp = Here;
            // The party steps off first, so that clicking back onto the camp is a move onto the
            // settlement.
            Go(FreeNeighbour());
            scene.Click(camp.coords);
            Assert.Equal("1", Flag(AmbienceParameter.IsShop));
            // While the shop is open the scene is still resolving, so the turn is held until the
            // shop closes.
            Assert.True(Open && scene.isResolving);
            scene.Cancel();
            Assert.False(Open || scene.isResolving);
            scene.Click(camp.coords);
            Assert.True(Open && scene.isResolving);
            // The back button closes the shop just as Cancel does and releases the turn.
            Assert.True(scene.Press("backButton"));
            Assert.False(scene.isResolving);
            Go(FreeNeighbour());
            // Moving off the settlement resets the shop ambience flag to "0".
            Assert.Equal("0", Flag(AmbienceParameter.IsShop));
        }

        [Fact]
        public void TowerShowsEachLineUpToASightBlockerAndHidesThemOnLeaving()
        {
            Begin();
            // A line of three cells whose first lets sight through and whose second is free for a blocker.
            Vector3Int Line(Vector3Int t) => Region.neighborDirs.FirstOrDefault(x => Cell(t + x * 3) != null && Cell(t + x * 2).regionObject == null && !(Cell(t + x).regionObject?.blocksSight ?? false));
            // The tower cell also needs an empty neighbour, so the party can step away afterwards.
            var tower = NearestFree(c => Line(c.coords) != Vector3Int.zero && c.neighbors.Any(n => n.regionObject == null));
            var t = tower.coords;
            var d = Line(t);
            Put(RegionObjectType.Tower, tower);
            Put(RegionObjectType.Obstacle, Cell(t + d * 2));
            Go(tower);
            Assert.Equal("1", Flag(AmbienceParameter.IsTower));
            // Collects every ray from the tower in all directions; the ray along d ends at the
            // obstacle.
            var lines = Region.neighborDirs.SelectMany(x => Ray(t, x)).ToList();
            Assert.All(lines, c => Assert.True(c.isVisible));
            Assert.Contains(Cell(t + d * 2), lines);
            // The cell behind the obstacle is never revealed by the tower.
            Assert.False(Shown(Cell(t + d * 3)));
            var away = tower.neighbors.First(c => c.regionObject == null);
            Go(away);
            // Cells within one step of the new position stay visible as ordinary neighbour sight,
            // so only the cells farther away are checked as hidden again.
            Assert.All(lines.Where(c => Dist(c, away) > 1), c => Assert.False(Shown(c)));
            Assert.Equal("0", Flag(AmbienceParameter.IsTower));
        }

        [Fact]
        public void APoolIsDiscoveredWhenSeenAndSteppingOnItChangesNothingMore()
        {
            Begin();
            // GetPath returns null for an unreachable cell, so the first pool the party can walk
            // to is picked.
            var pool = (CorruptionPool)All(RegionObjectType.CorruptionPool).First(p => region.GetPath(Here, Cell(p.coords)) != null);
            // The pool's crystalIndex selects the beast buff that it discovers.
            var buff = rvc.stats.beastBuffs[pool.crystalIndex];
            int updates = 0;
            rvc.stats.onUpdateBuff += b => { if (b == buff) updates++; };
            Go(Cell(pool.coords));
            Assert.Equal(pool.coords, rvc.avatarCoords);
            Assert.True(buff.wasDiscovered);
            // A single update means discovery happened once, when the pool came into sight, and
            // stepping onto it changed nothing further.
            Assert.Equal(1, updates);
        }

        [Fact]
        public void ClueShowsTheFoundViewLeavesTheMapAndCountsOnceClosed()
        {
            Begin(clues: "clue-hunt");
            var expedition = GlobalGameData.I.avatarData.availableExpeditions.Single();
            var cell = Cell(All(RegionObjectType.Clue).Single().coords);
            Go(cell);
            var view = Object.FindObjectsOfType<FoundClueView>().Single();
            Assert.StartsWith($"Clue 1 of {expedition.quest.clues.count} found: {expedition.quest.clues.name}.", view.shownText);
            Assert.Null(cell.regionObject);
            Assert.Contains("one-shot event:/Tracking/Clue/Collect", Sounds());
            // The clue stays uncounted while the found view is open; the count rises only once the
            // view is confirmed.
            Assert.Equal(0, expedition.cluesFound);
            scene.Confirm();
            Assert.Empty(Object.FindObjectsOfType<FoundClueView>());
            Assert.Equal(1, expedition.cluesFound);
            Assert.True(rvc.didFindClue);
            // Further dialogue plays after the view closes.
            Assert.NotEmpty(Quiet());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("clue-hunt")]
        public void NoClueUnlessAnExpeditionOfThisBiomeStillNeedsOne(string quest)
        {
            // The scene is built by hand instead of through Begin, so that the clue counts can be
            // filled before the region starts.
            scene = SceneSetup.Build();
            scene.SetUpAvatar(null, clueQuestKey: quest, biomeKey: "forest");
            // Marks every available expedition as having found all its clues; with a null quest
            // the list may have nothing to mark.
            foreach (var e in GlobalGameData.I.avatarData.availableExpeditions) e.cluesFound = e.quest.clues.count;
            scene.StartRegion("forest", "Mossy Hollow");
            Assert.Empty(All(RegionObjectType.Clue));
        }

        [Fact]
        public void ARescueQuestPlacesTheCharacterInsteadOfTheClueAndCollectsIt()
        {
            Begin("rescue-mallow", clues: "clue-hunt");
            Assert.True(rvc.isRescueMission);
            Assert.Empty(All(RegionObjectType.Clue));
            var cell = Cell(All(RegionObjectType.Character).Single().coords);
            // The click is made directly instead of through Go, so that Quiet can capture the
            // lines that follow.
            Assert.True(scene.Click(cell.coords));
            var lines = Quiet();
            Assert.Null(cell.regionObject);
            Assert.True(rvc.didRescueCharacter);
            Assert.Contains(lines, l => l.StartsWith("Mallow:"));
        }
    }
}
