/*
 * Tests the region map itself. It covers generation rules and retries, party movement and fog of
 * war, the beast's steps toward pools and lures, pool eating and its buffs, recon beside the
 * beast, stat tracking handed to battle, and hex-grid paths and distances on small standalone
 * regions. Region operations return tasks; Run pumps the engine until a task completes and
 * rethrows its fault, so tests stay synchronous. BeastStep recomputes the beast's next cell from
 * the same avoid list the beast uses, which lets a test predict where it will move. Triple stages
 * a pair of cells beside the settlement and a cell beyond both, so the party and beast can be
 * placed exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeastBreaker.Data;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using BeastBreaker.Shared.StatTracking;
using Galnefen;
using Galnefen.Localization;
using UnityEngine;
using Xunit;
using BuffType = BeastBreaker.Expedition.RegionStats.BeastBuffType;

namespace BeastBreaker.Tests
{
    public class MapTurnTests : SceneTest
    {
        RegionViewController rvc => scene.rvc;
        Region region => scene.rvc.region;
        /// <summary>
        /// Object types the beast's path may not cross. BeastStep and the generation reachability
        /// check both use this list, so predicted paths follow the same rules as real ones.
        /// </summary>
        static readonly Type[] beastAvoids = { typeof(SpawnSite), typeof(Settlement), typeof(Character), typeof(Clue) };

        /// <summary>
        /// Pumps the engine until the task completes, within the bound given. GetResult then
        /// rethrows any exception the task faulted with, so a failed move fails the test.
        /// </summary>
        static void Run(Task t) { EngineHost.RunUntil(() => t.IsCompleted, 900); t.GetAwaiter().GetResult(); }
        void Put(RegionObject o, Vector3Int c) => Run(region.MoveObject(o, c));
        RegionCell Cell(Vector3Int c) => region.GetCell(c);
        /// <summary>
        /// Excludes the centre cell, so this yields up to six neighbours, and fewer on the map's
        /// edge.
        /// </summary>
        IEnumerable<RegionCell> Around(Vector3Int c) => region.GetCellsInRange(c, 1).Where(x => x.coords != c);
        List<RegionObject> All(RegionObjectType t) => region.GetAllObjectsOfType(t);
        string Tile() => rvc.tileInfoView.Get<TextView>("nameLabel").text;

        /// <summary>The beast's next cell from the given one, toward the pool or lure closest to it, as Beast.Move picks it.</summary>
        Vector3Int BeastStep(Vector3Int from) =>
            region.GetPath(Cell(from), Cell(region.GetClosestObject(from, RegionObjectType.CorruptionPool, RegionObjectType.Lure).coords), null, beastAvoids)[1].coords;

        // Two cells next to the settlement and each other, and the cell beyond both (emptied).
        (Vector3Int d1, Vector3Int d2, Vector3Int far) Triple()
        {
            // Pairs neighbour i with neighbour i+1, where the modulo wraps the sixth back to the
            // first. far = d1 + d2 - s is the cell one step beyond both. For example, with s at
            // the origin, d1 (1,-1,0) and d2 (1,0,-1) give far (2,-1,-1), which is adjacent to
            // both.
            var s = rvc.avatarCoords;
            var options = Enumerable.Range(0, 6).Select(i => (d1: s + Region.neighborDirs[i], d2: s + Region.neighborDirs[(i + 1) % 6]))
                .Select(x => (x.d1, x.d2, far: x.d1 + x.d2 - s))
                .Where(x => Cell(x.d1) != null && Cell(x.d2) != null && Cell(x.far) != null)
                .OrderBy(x => Cell(x.far).regionObject == null ? 0 : 1).ThenByDescending(x => Around(x.far).Count(c => c.regionObject == null)).First();
            // If even the best far cell holds an object, that object is destroyed so the beast can
            // stand there.
            if (Cell(options.far).regionObject != null) Run(region.DestroyObject(Cell(options.far).regionObject));
            return options;
        }

        void Start(string location = "Mossy Hollow", bool conditions = false)
        {
            StartRegion("forest", location, unlockedConditions: conditions);
            Assert.True(scene.hasStarted);
        }

        [Fact]
        public void GenerationPlacesEachTypeByItsRulesAndGivesEveryPoolABuff()
        {
            Start();
            // Loads the forest generator prefab to read the count and distance rules the region
            // was built with.
            var generator = SceneSetup.Load<GameObject>("prefab/generator/forest").GetComponent<DefaultRegionGenerator>();
            foreach (var rule in generator.objects)
                Assert.InRange(region.GetObjectCount(rule.type), rule.minCount, rule.maxCount);
            // For each placed object and each of its relationship rules, no object of the rule's
            // other type may lie within minDist - 1. For example, minDist 3 leaves range 2 free of
            // that type.
            foreach (var cell in region.allCells.Where(c => c.regionObject != null))
                foreach (var rule in cell.regionObject.relationships)
                    Assert.DoesNotContain(region.GetCellsInRange(cell.coords, rule.minDist - 1),
                        c => c != cell && c.regionObject != null && c.regionObject.type == rule.otherObject);
            var settlement = Cell(All(RegionObjectType.Settlement)[0].coords);
            // Every empty cell must be reachable from the settlement.
            Assert.All(region.allCells.Where(c => c.regionObject == null), c => Assert.NotNull(region.GetPath(settlement, c)));
            var pools = All(RegionObjectType.CorruptionPool).Cast<CorruptionPool>().ToList();
            Assert.Equal(pools.Count, region.stats.beastBuffs.Length);
            // Exactly one buff exists per pool, and the pools' crystal indices are 0 to count - 1,
            // each used once.
            Assert.Equal(Enumerable.Range(0, pools.Count), pools.Select(p => p.crystalIndex).OrderBy(i => i));
            Assert.All(pools, p => Assert.Same(rvc.GetBeastBuffSprite(region.stats.beastBuffs[p.crystalIndex].type), p.indicatorSpriteRenderer.sprite));
            // Every pool must be reachable by the beast under its own avoid list.
            Assert.All(pools, p => Assert.NotNull(region.GetPath(Cell(rvc.beast.coords), Cell(p.coords), null, beastAvoids)));
            Assert.Equal(pools.Count, region.stats.crystals.max);
            Assert.Equal(1, region.stats.recon.max);
            Assert.Equal(1, rvc.revealDeck.count);
        }

        [Fact]
        public void GenerationGivesUpAfterFiftyTriesAndTheControllerRetriesWithoutABeast()
        {
            // The beast rule lives on the shared prefab asset. The finally block sets both counts
            // back to 1, so later tests load a prefab with one beast.
            var beastRule = SceneSetup.Load<GameObject>("prefab/generator/forest").GetComponent<DefaultRegionGenerator>().objects.Single(o => o.type == RegionObjectType.Beast);
            try
            {
                beastRule.minCount = beastRule.maxCount = 0;
                StartRegion("forest", "Thornwood Edge");
            }
            finally { beastRule.minCount = beastRule.maxCount = 1; }
            // With no beast the region fails each time. The log must show exactly 100 retry lines,
            // then the message for giving up after 100 attempts.
            Assert.Equal(100, printed.ToString().Split('\n').Count(l => l.Contains("Map generation failed. Retrying...")));
            Assert.Contains("Could not generate region after 100 attempts", printed.ToString());

            // A one-ring grid asked for exactly three towers. Seed 7 is passed to Generate, and
            // the test expects Generate itself to fail after 50 attempts.
            var impossible = new GameObject("gen").AddComponent<DefaultRegionGenerator>();
            impossible.gridSize = 1;
            impossible.objects = new List<DefaultRegionGenerator.GenerateObject> { new() { type = RegionObjectType.Tower, minCount = 3, maxCount = 3 } };
            var task = impossible.Generate(7);
            EngineHost.RunUntil(() => task.IsCompleted);
            // task.Exception wraps the fault in an AggregateException, so the thrown exception is
            // its InnerException. It is matched by type name.
            Assert.Equal("RegionGenerationException", task.Exception.InnerException.GetType().Name);
            Assert.Contains("after 50 attempts", task.Exception.InnerException.Message);
        }

        [Fact]
        public void AClickWalksThePartyAndMovesTheFog()
        {
            // The avatar plus the two companions make the three tracked characters counted below.
            StartRegion("forest", "Old Root Clearing", companions: new[] { "granny", "alchemilla" });
            while (rvc.dialogueController.isPlayingDialogue) scene.Confirm();
            var from = rvc.avatarCoords;
            // The target is at least two cells away, so the walk takes several steps, and it is
            // not beside the beast.
            var to = NearestFree(c => region.GetDistance(c.coords, from) >= 2 && region.GetDistance(c.coords, rvc.beast.coords) > 1).coords;
            var characters = rvc.party.GetComponentsInChildren<TrackingCharacter>().ToList();
            Assert.Equal(3, characters.Count);
            var starts = characters.Select(c => c.transform.position).ToList();
            // Without settling, two engine steps catch the walk mid-way. The skipper (index 0) has
            // moved while the third character has not, so the party sets off in order.
            scene.Click(to, settle: false);
            EngineHost.Step(2);
            Assert.NotEqual(starts[0], characters[0].transform.position);
            Assert.Equal(starts[2], characters[2].transform.position);
            scene.Settle();

            Assert.Equal(to, rvc.avatarCoords);
            var view = rvc.view.GetViewForCell(Cell(to)).transform;
            // After settling, the skipper stands on the destination's skipperPoint and the third
            // character on partyPoints[1], each within 0.01 units.
            Assert.True(Vector3.Distance(view.TransformPoint(rvc.party.defaultFormation.skipperPoint), characters[0].transform.position) < 0.01f);
            Assert.True(Vector3.Distance(view.TransformPoint(rvc.party.defaultFormation.partyPoints[1]), characters[2].transform.position) < 0.01f);
            // Cells beside the old spot but more than one step from the new one drop out of sight.
            // They stay remembered, and their fog is drawn at alpha 0.6, checked to three
            // decimals.
            foreach (var cell in region.GetCellsInRange(from, 1).Where(c => region.GetDistance(c.coords, to) > 1 && c.coords != from))
            {
                Assert.False(cell.isVisible);
                Assert.True(cell.wasVisible);
                Assert.Equal(0.6f, rvc.view.GetViewForCell(cell).fogOfWar.color.a, 3);
            }
            Assert.All(region.GetCellsInRange(to, 1), c => Assert.True(c.isVisible));
            Assert.All(region.GetCellsInRange(to, 1), c => Assert.False(rvc.view.GetViewForCell(c).fogOfWar.gameObject.activeSelf));
        }

        [Fact]
        public void ClicksThatDoNotMoveThePartyAndHoverInfo()
        {
            Start();
            // A snapshot of the party cell, the beast cell and the turn count, compared after the
            // refused move.
            var (s, beast, turns) = (rvc.avatarCoords, rvc.beast.coords, (int)region.stats.turns);
            scene.Click(s);
            // Clicking the party's own cell opens the recipes, and the back button closes them
            // again.
            Assert.True(rvc.recipesViewController.gameObject.activeInHierarchy && scene.Press("backButton"));

            var obstacle = (Obstacle)All(RegionObjectType.Obstacle)[0];
            scene.Click(obstacle.coords);
            Assert.Equal("one-shot " + obstacle.blockMoveSound, Sounds().Last());

            var asked = new List<Vector3Int>();
            // A validation hook that returns false refuses the move. The recorded list proves it
            // was asked once, for the clicked cell, and the snapshot shows neither side moved and
            // no turn passed.
            rvc.preMoveValidation = (r, c) => { asked.Add(c); return false; };
            var next = Around(s).First().coords;
            scene.Click(next);
            Assert.Equal(new[] { next }, asked);
            Assert.Equal((s, beast, turns), (rvc.avatarCoords, rvc.beast.coords, (int)region.stats.turns));

            // A never-seen cell whose object is not always visible names nothing, so the tile
            // label reads "Unknown".
            scene.Hover(region.allCells.First(c => !c.wasVisible && c.regionObject != null && !c.regionObject.alwaysVisible).coords);
            Assert.Equal("Unknown", Tile());
            scene.Hover(Around(s).Last().coords);
            Assert.Equal("Empty", Tile());
            scene.Hover(s);
            Assert.Equal("Camp", Tile());
        }

        [Fact]
        public void TheBeastStepsTowardTheNearestPoolAndLeavesTracks()
        {
            Start();
            var start = rvc.beast.coords;
            var next = BeastStep(start);
            // The party moves to a free cell other than the beast's predicted step, so the party
            // does not stand where the beast would go.
            var to = Around(rvc.avatarCoords).First(c => c.regionObject == null && c.coords != next).coords;
            scene.Click(to);
            Assert.Equal(next, rvc.beast.coords);
            // The beast leaves a Tracks object on the cell it left.
            Assert.Equal(RegionObjectType.Tracks, Cell(start).regionObject.type);
        }

        [Theory]
        [InlineData(BuffType.Strength)]
        [InlineData(BuffType.Defense)]
        [InlineData(BuffType.Level)]
        [InlineData(BuffType.Aggro)]
        [InlineData(BuffType.Speed)]
        public void EatingAPoolGainsACrystalAndAppliesItsBuff(BuffType type)
        {
            Start();
            // Picks a pool and an empty neighbour of it that touches exactly one pool, so from
            // there this pool is the beast's only adjacent target.
            var (pool, near) = All(RegionObjectType.CorruptionPool).Cast<CorruptionPool>().SelectMany(p => Around(p.coords).Select(c => (p, c)))
                .First(x => x.c.regionObject == null && region.GetCellsInRange(x.c.coords, 1).Count(y => y.regionObject is CorruptionPool) == 1);
            Put(rvc.beast, near.coords);
            var buff = region.stats.beastBuffs[pool.crystalIndex];
            // The pool's buff is overwritten with the theory's type before the beast reaches it.
            buff.type = type;
            var b = rvc.beastStats;
            // Stats are read in the order strength, defense, level, speed, aggro, which matches
            // the expected list on the next assert.
            int[] Stats() => new[] { b.strength, b.defense, b.level, rvc.beast.speed, b.aggro };
            var before = Stats();
            var camera = WorldCamera.I.shaker.transform;
            var still = camera.localPosition;
            // The click is not settled, so the crystal gain and the camera shake can be caught
            // while they happen.
            scene.Click(Around(rvc.avatarCoords).First(c => c.regionObject == null).coords, settle: false);
            Assert.True(EngineHost.RunUntil(() => region.stats.crystals == 1));
            Assert.True(EngineHost.RunUntil(() => camera.localPosition != still, 2));
            scene.Settle();

            Assert.Equal(pool.coords, rvc.beast.coords);
            // The region generated three pools in this setup, so one is eaten and two remain.
            Assert.Equal(2, region.GetObjectCount(RegionObjectType.CorruptionPool));
            Assert.Contains("one-shot " + rvc.beast.consumePool1, Sounds());
            var delta = Stats().Zip(before, (a, c) => a - c).ToArray();
            // Only the buff's own stat changes. Aggro drops by 1, Speed rises by 1, and the others
            // rise by 3. For example, Level gives deltas {0,0,3,0,0}.
            Assert.Equal(new[] { BuffType.Strength, BuffType.Defense, BuffType.Level, BuffType.Speed, BuffType.Aggro }
                .Select(t => t != type ? 0 : t == BuffType.Aggro ? -1 : t == BuffType.Speed ? 1 : 3), delta);
            Assert.True(buff.wasActivated);
            var poolView = rvc.trackingCorruptionPoolsViewController.GetComponentsInChildren<TrackingCorruptionPoolView>()[pool.crystalIndex];
            Assert.True(poolView.Get<GameObject>("absorbedObject").activeSelf);
        }

        [Theory]
        [InlineData(1, false, 1)]
        [InlineData(2, false, 2)]
        [InlineData(2, true, 0)]
        public void SpeedGivesStepsAndAFrozenBeastStays(int speed, bool frozen, int steps)
        {
            Start("Thornwood Edge");
            var start = rvc.beast.coords;
            var first = BeastStep(start);
            var second = BeastStep(first);
            rvc.beast.speed = speed;
            rvc.beast.isFrozen = frozen;
            // The party steps somewhere other than either predicted beast cell, so it never blocks
            // the beast's path.
            scene.Click(Around(rvc.avatarCoords).First(c => c.regionObject == null && c.coords != first && c.coords != second).coords);
            // The number of steps picks the expected cell. Speed 1 gives first, speed 2 gives
            // second, and a frozen beast stays on start.
            Assert.Equal(new[] { start, first, second }[steps], rvc.beast.coords);
        }

        [Fact]
        public void TheBeastReachingThePartyPromptsTheEncounter()
        {
            Start();
            var (d1, d2, far) = Triple();
            // With no pools left, the lure on d1 becomes the beast's target. From far, one step
            // reaches d1.
            foreach (var pool in All(RegionObjectType.CorruptionPool)) Run(region.DestroyObject(pool));
            region.SpawnObject(rvc.objectPrefabs[RegionObjectType.Lure], d1);
            Put(rvc.beast, far);
            // The party and the beast both end on d1, which opens the encounter choice.
            scene.Click(d1);
            Assert.Equal(d1, rvc.beast.coords);
            Assert.True(rvc.choice.view.gameObject.activeInHierarchy);
            Assert.Contains(scene.ActiveButtons(), x => x.name == "sneakButton");
            // Crystals were never filled, so this encounter is the rough attack, not an ambush.
            Assert.Equal(RegionStats.AttackType.AttackRough, region.stats.attackType);
        }

        [Fact]
        public void ReconNextToTheBeastRevealsTraitsAndDiscoversAbsorbedBuffs()
        {
            // Unlocked conditions give the beast strength and weakness traits to reveal.
            Start(conditions: true);
            var (d1, d2, far) = Triple();
            // Frozen at far, the beast stays next to both d1 and d2, so every move below ends
            // beside it.
            rvc.beast.isFrozen = true;
            Put(rvc.beast, far);
            var buff = region.stats.beastBuffs[0];
            // An activated but undiscovered buff is set up so the test can check that recon
            // discovers it.
            buff.wasActivated = true;
            buff.wasDiscovered = false;
            var revealed = new List<RegionViewController.RevealDetail>();
            rvc.onBeastTraitRevealed += d => revealed.Add(d);
            int stamps = VoStampManager.I.history.Count;
            // Four moves alternate between d1 and d2, each one ending beside the beast.
            foreach (var c in new[] { d1, d2, d1, d2 }) scene.Click(c);

            Assert.Equal(3, (int)region.stats.recon);
            // The reveals are sorted before comparison, so the test holds whatever order they come
            // in.
            Assert.Equal(new[] { "Element", "Strength", "Weakness" }, revealed.Select(r => r.ToString()).OrderBy(x => x));
            Assert.Equal(new[] { "Learned Element!", "Learned Strength!", "Learned Weakness!" }, VoStampManager.I.history.Skip(stamps).OrderBy(x => x));
            Assert.Equal(0, rvc.revealDeck.count);
            Assert.True(buff.wasDiscovered);
            Assert.Equal(rvc.beastStats.level.ToString(), rvc.beastStatsView.Get<BeastBreaker.Resources.ResourceView>("lvlView").text);
            Assert.All(new[] { "strengthView", "weaknessView" }, v => Assert.True(rvc.beastStatsView.Get(v).Get<bool>("isRevealed")));
        }

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 1)]
        public void ReconOnTheBeastsOwnTile(bool onlyAdjacent, int recon)
        {
            Start();
            var (d1, _, _) = Triple();
            rvc.beast.isFrozen = true;
            rvc.onlyAllowAdjacentRecon = onlyAdjacent;
            // The beast is frozen on d1 and the party is sent onto it. The assert below shows the
            // party does end on that cell.
            Put(rvc.beast, d1);
            scene.Click(d1);
            Assert.Equal(d1, rvc.avatarCoords);
            Assert.Equal(recon, (int)region.stats.recon);
        }

        [Fact]
        public void TheStatTrackerCountsAndHandsItsStatsToTheBattle()
        {
            Start();
            var (d1, d2, far) = Triple();
            // A Material2 object on d1 is taken when the party moves there.
            region.SpawnObject(rvc.objectPrefabs[RegionObjectType.Material2], d1);
            Put(rvc.beast, far);
            var poolCell = Around(far).First(c => c.regionObject == null && c.coords != d1 && c.coords != d2);
            // The pool goes beside far but off d1 and d2. The beast eats it on the party's move,
            // which gives the crystal checked next.
            Put(All(RegionObjectType.CorruptionPool)[0], poolCell.coords);
            scene.Click(d1);
            Assert.Equal(1, (int)region.stats.crystals);
            scene.Click(rvc.beast.coords);
            Assert.True(scene.Press("sneakButton"));

            var (id, data) = transitions.Single();
            Assert.Equal(SceneID.Battle, id);
            // The tracker's counts are read from the TrackingData handed to the battle, keyed by
            // stat id.
            var stats = data.GetData<TrackingData>().stats.ToDictionary(s => s.id, s => s.value);
            Assert.Equal(2, stats[StatId.MaterialsTaken]);
            Assert.Equal(1, stats[StatId.BeastsSlain]);
            Assert.Equal(2, stats[StatId.CrystalsUsed]);
            Assert.Equal(0, stats[StatId.ExperiencesDeclined]);
        }

        [Theory]
        [InlineData(RegionObjectType.Settlement, false, false, 3)]
        [InlineData(RegionObjectType.Obstacle, false, false, 4)]
        [InlineData(RegionObjectType.Settlement, true, false, 4)]
        [InlineData(RegionObjectType.Obstacle, false, true, 0)]
        public void PathsGoAroundBlockersAndAvoidedTypes(RegionObjectType middle, bool avoid, bool walled, int length)
        {
            Start();
            // A region of size 1 is the centre cell plus its six neighbours: seven cells.
            var r = new Region(1);
            Run(r.SpawnAllObjects());
            // The blocker sits at the centre, between two opposite cells two steps apart. A
            // passable Settlement gives the straight 3-cell path. An Obstacle, or an avoided
            // Settlement, forces a 4-cell detour.
            r.SpawnObject(rvc.objectPrefabs[middle], Vector3Int.zero);
            // Walling both side cells as well as the centre leaves no way through. GetPath returns
            // null, which counts as length 0.
            if (walled) foreach (var c in new Vector3Int[] { new(1, 0, -1), new(-1, 1, 0) }) r.SpawnObject(rvc.objectPrefabs[RegionObjectType.Obstacle2], c);
            var path = r.GetPath(r.GetCell(new(0, -1, 1)), r.GetCell(new(0, 1, -1)), null, avoid ? new[] { typeof(Settlement) } : new Type[0]);
            Assert.Equal(length, path?.Count ?? 0);
            // Every consecutive pair of cells on a found path must be exactly one step apart.
            Assert.True(path == null || path.Zip(path.Skip(1), (a, b) => r.GetDistance(a.coords, b.coords)).All(d => d == 1));
        }

        [Fact]
        public void PathsAroundAWallAreShortest()
        {
            Start();
            var r = new Region(3);
            Run(r.SpawnAllObjects());
            // A wall of four obstacles runs along one row through the centre. The endpoints are
            // hex distance max(5,2,3) = 5 apart, so a 6-cell path means the detour costs no extra
            // steps.
            foreach (var c in new Vector3Int[] { new(0, 0, 0), new(1, 0, -1), new(-1, 0, 1), new(2, 0, -2) }) r.SpawnObject(rvc.objectPrefabs[RegionObjectType.Obstacle2], c);
            Assert.Equal(6, r.GetPath(r.GetCell(new(-3, 1, 2)), r.GetCell(new(2, -1, -1))).Count);
        }

        [Fact]
        public void RangeAndDistanceOnTheHexGrid()
        {
            var r = new Region(2);
            // A region of size 2 holds 1 + 6 + 12 = 19 cells.
            Assert.Equal(19, r.allCells.Count);
            Assert.Equal(2, r.GetDistance(new(2, -1, -1), Vector3Int.zero));
            // Hex distance is the largest coordinate difference. From (2,-2,0) to (-2,1,1) the
            // differences are (4,-3,-1), giving 4.
            Assert.Equal(4, r.GetDistance(new(2, -2, 0), new(-2, 1, 1)));
            Assert.Equal(7, r.GetCellsInRange(Vector3Int.zero, 1).Count);
            // A corner cell has three neighbours on the map, so its range 1 holds four cells
            // including itself.
            Assert.Equal(4, r.GetCellsInRange(new(2, -2, 0), 1).Count);
            // Asking for range 3 is clipped to the 19 cells the map has.
            Assert.Equal(19, r.GetCellsInRange(Vector3Int.zero, 3).Count);
            Assert.Equal(3, r.GetCell(new(2, -2, 0)).neighbors.Count);
            // (1,1,1) is invalid because cube coordinates must sum to zero. (3,-3,0) is valid cube
            // coordinates but lies outside size 2.
            Assert.False(r.IsValidCoords(new(1, 1, 1)));
            Assert.False(r.IsValidCoords(new(3, -3, 0)));
            Assert.Null(r.GetCell(new(3, -3, 0)));
        }

        [Theory]
        [InlineData(2, false, false)]
        [InlineData(3, false, true)]
        [InlineData(3, true, false)]
        public void IsValidCellKeepsTheBeastAwayFromTheSettlement(int distance, bool occupied, bool valid)
        {
            Start();
            var beast = rvc.objectPrefabs[RegionObjectType.Beast];
            // The beast prefab must keep at least three cells from a settlement.
            Assert.Contains(beast.relationships, x => x.minDist == 3 && x.otherObject == RegionObjectType.Settlement);
            var r = new Region(3);
            Run(r.SpawnAllObjects());
            r.SpawnObject(rvc.objectPrefabs[RegionObjectType.Settlement], Vector3Int.zero);
            // The cell lies straight along one axis, so its distance from the origin settlement
            // equals distance. 2 is too close, and 3 is valid unless another object occupies it.
            var cell = r.GetCell(new(distance, -distance, 0));
            if (occupied) r.SpawnObject(rvc.objectPrefabs[RegionObjectType.Material1], cell.coords);
            Assert.Equal(valid, beast.IsValidCell(cell, r));
        }
    }
}
