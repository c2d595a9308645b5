/*
 * Drives a region scene through the beast encounter and checks what the player is offered and what
 * each answer does. The party either walks onto the beast or the beast moves onto the party. Each
 * test then reads which choice buttons are active, the header texts and the attack type, and
 * presses a button to check the end condition and the scene transitions that follow. The helpers
 * all work through the scene's region controller. Start opens a fixed forest region and clears the
 * opening dialogue, Go clicks a cell and clears dialogue again, and BeastComes forces the beast's
 * next move onto the party. The last tests cover the pause menu and quitting through Abandon.
 */
using System.Linq;
using BeastBreaker.Data;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using BeastBreaker.Resources;
using Galnefen.Localization;
using UnityEngine;
using Xunit;
using static BeastBreaker.Expedition.RegionStats;

namespace BeastBreaker.Tests
{
    public class EncounterTests : SceneTest
    {
        RegionViewController rvc => scene.rvc;
        RegionChoiceView view => rvc.choice.view;

        /// <summary>
        /// Start ends with Talk, so every test begins after the opening dialogue has been
        /// confirmed.
        /// </summary>
        void Start(string quest = null) { StartRegion("forest", "Mossy Hollow", quest); Talk(); }

        // Confirms dialogue lines, but leaves the loss dialogue over the lose view alone.
        void Talk()
        {
            // The cap of 20 confirms keeps a dialogue that never ends from hanging the test. The
            // loop also stops once the lose view is active, so the loss dialogue is left playing,
            // which the settlement test asserts.
            for (int i = 0; i < 20 && rvc.dialogueController.isPlayingDialogue && !rvc.gameOverView.view.gameObject.activeSelf; i++) scene.Confirm();
        }

        void Go(Vector3Int coords) { scene.Click(coords); Talk(); }

        /// <summary>
        /// Returns the neighbours holding no region object, in neighbour order. Callers index [0]
        /// and [1], so they rely on at least one or two free cells beside the party.
        /// </summary>
        RegionCell[] Free(Vector3Int c) => rvc.region.GetCell(c).neighbors.Where(x => x.regionObject == null).ToArray();

        /// <summary>
        /// Joins the names of the active choices in the fixed order avoid, sneak, ambush, notYet,
        /// so one string such as "avoid sneak" pins both which buttons are shown and which are
        /// hidden.
        /// </summary>
        string Shown() => string.Join(" ", new[] { ("avoid", view.avoidChoice), ("sneak", view.sneakChoice), ("ambush", view.ambushChoice), ("notYet", view.notYetChoice) }
            .Where(x => x.Item2.activeSelf).Select(x => x.Item1));

        /// <summary>Steps the party off the settlement; the beast then moves onto the party.</summary>
        void BeastComes()
        {
            // The lambda reads the party's coordinates when the beast moves, not when it is set.
            // Once the party steps to the free neighbour, the beast targets that new cell.
            rvc.beast.moveOverride = () => rvc.avatarCoords;
            Go(Free(rvc.avatarCoords)[0].coords);
        }

        /// <summary>
        /// Gains the resource's full max, then lets the scene settle before any check reads the
        /// views.
        /// </summary>
        void Fill(Resource r) { r.Gain(r.max); scene.Settle(); }

        [Fact]
        public void SneakAttackStartsTheBattleAsThePlayersFight()
        {
            Start();
            // Walking onto the beast's own cell is the player-started encounter, which offers
            // avoid and sneak.
            Go(rvc.beast.coords);
            Assert.Equal("avoid sneak", Shown());
            Assert.Equal(("You approach the Beast.", "It does not see you."), (view.header1.text, view.header2.text));
            Assert.Equal(AttackType.AttackBeast, rvc.stats.attackType);
            scene.Press("sneakButton");
            // Single also asserts that exactly one transition was requested.
            var (id, data) = transitions.Single();
            Assert.Equal(SceneID.Battle, id);
            Assert.Same(rvc.expeditionData, data.GetData<ExpeditionData>());
            var t = data.GetData<TrackingData>();
            Assert.True(t.didPlayerStartFight);
            Assert.Same(rvc.beastIdentity, t.beastIdentity);
            Assert.Same(rvc.beastStats, t.beastStats);
            // The consumables handed to battle are a distinct collection whose contents equal the
            // region's.
            Assert.NotSame(rvc.stats.consumables, t.consumables);
            Assert.Equal(rvc.stats.consumables, t.consumables);
            Assert.Equal(rvc.statTracker.allStats, t.stats);
            Assert.False(t.didFindClue);
            Assert.Null(t.clueQuest);
            // After requesting the battle transition, the region controller is disabled.
            Assert.False(rvc.enabled);
        }

        [Fact]
        public void AvoidClosesTheChoiceAndTheHuntGoesOn()
        {
            Start();
            Go(rvc.beast.coords);
            scene.Press("avoidButton");
            Assert.Empty(transitions);
            Assert.False(view.gameObject.activeSelf);
            Assert.Equal(RegionEndCondition.None, rvc.endCondition);
            // Avoiding leaves the party and the beast on different cells.
            Assert.NotEqual(rvc.avatarCoords, rvc.beast.coords);
            // The beast may stand in the party's only way out.
            Go(NearestFree().coords);
            Assert.True(rvc.enabled);
        }

        [Fact]
        public void AnAmbushOffersOnlyTheFightAndTheBeastStartsIt()
        {
            Start();
            // Full crystals are what turn the beast's approach into an ambush. Compare the theory
            // below, where no crystals give the rough attack instead.
            Fill(rvc.stats.crystals);
            BeastComes();
            Assert.Equal("ambush", Shown());
            Assert.Equal(("You cross paths with the Beast.", "It charges at you!"), (view.header1.text, view.header2.text));
            Assert.Equal(AttackType.AmbushedByBeast, rvc.stats.attackType);
            scene.Press("ambushButton");
            Assert.Equal(RegionEndCondition.FightInitiatedByBeast, rvc.endCondition);
            var (id, data) = transitions.Single();
            Assert.Equal(SceneID.Battle, id);
            Assert.False(data.GetData<TrackingData>().didPlayerStartFight);
        }

        /// <summary>
        /// Two ways to reach avoid and sneak when the beast comes. With no crystals, the
        /// cross-paths header stays but the type is AttackRough. With full crystals and
        /// alwaysAllowIgnore set, the approach header and AttackBeast are used, as when the party
        /// walks onto the beast.
        /// </summary>
        [Theory]
        [InlineData(false, false, "You cross paths with the Beast.", AttackType.AttackRough)] // no crystals: no ambush
        [InlineData(true, true, "You approach the Beast.", AttackType.AttackBeast)]          // alwaysAllowIgnore
        public void WithoutAnAmbushTheSneakChoiceIsShown(bool crystals, bool ignore, string header, AttackType type)
        {
            Start();
            if (crystals) Fill(rvc.stats.crystals);
            rvc.beast.alwaysAllowIgnore = ignore;
            BeastComes();
            Assert.Equal("avoid sneak", Shown());
            Assert.Equal(header, view.header1.text);
            Assert.Equal(type, rvc.stats.attackType);
        }

        [Fact]
        public void BeforeTheRescueOnlyRetreatIsOffered()
        {
            // The rescue-mallow quest makes the region a rescue mission. Even with full crystals
            // and the beast arriving, only notYet is offered, and pressing it ends nothing.
            Start("rescue-mallow");
            Assert.True(rvc.isRescueMission);
            Fill(rvc.stats.crystals);
            BeastComes();
            Assert.Equal("notYet", Shown());
            scene.Press("notYetButton");
            Assert.False(view.gameObject.activeSelf);
            Assert.Equal(RegionEndCondition.None, rvc.endCondition);
            Assert.Empty(transitions);
        }

        [Fact]
        public void TheBeastOnTheSettlementLosesTheRegionAndReturnHomeLeavesOnce()
        {
            Start();
            var region = rvc.region;
            // Every corruption pool is removed before the beast is placed beside the settlement.
            foreach (var pool in region.GetAllObjectsOfType(RegionObjectType.CorruptionPool)) region.DestroyObject(pool);
            var near = Free(rvc.avatarCoords);
            region.MoveObject(rvc.beast, near[0].coords);
            scene.Settle();
            Talk();
            // The party steps to a second free neighbour. After that move the settlement is gone
            // and the region ends as SettlementDestroyed.
            Go(near[1].coords);
            var biome = rvc.expeditionData.biome;
            Assert.Equal(RegionEndCondition.SettlementDestroyed, rvc.endCondition);
            Assert.Empty(region.GetAllObjectsOfType(RegionObjectType.Settlement));
            Assert.True(rvc.gameOverView.view.gameObject.activeSelf);
            Assert.Contains("Mossy Hollow", rvc.gameOverView.view.Get<TextView>("settlementText").text);
            // The last three sounds must be, in order: stop the biome's ambience, stop its music,
            // then play its lose track.
            Assert.Equal(new[] { $"stop ambience {biome.ambienceTrack}", $"stop music {biome.musicTrack}", $"music {biome.loseTrack}" }, Sounds().TakeLast(3));
            Assert.True(rvc.dialogueController.isPlayingDialogue);
            Assert.Empty(transitions);
            scene.Press("returnHomeButton");
            // The second press must not add a transition. Single below proves the region is left
            // only once.
            scene.Press("returnHomeButton");
            var (id, data) = transitions.Single();
            Assert.Equal(SceneID.SettlementMain, id);
            Assert.Same(rvc.expeditionData, data.GetData<ExpeditionData>());
        }

        /// <summary>
        /// Single also asserts that the scene holds exactly one PauseMenu.
        /// </summary>
        PauseMenu Menu() => UnityEngine.Object.FindObjectsOfType<PauseMenu>().Single();

        [Fact]
        public void TheMenuActionPausesUntilResume()
        {
            Start();
            scene.Action("UI/Menu");
            var menu = Menu();
            Assert.Equal(0f, Time.timeScale);
            Assert.True(menu.gameObject.activeInHierarchy);
            Assert.True(menu.warnOnQuit);
            Assert.Contains("will be lost", menu.unsavedAlertContent);
            Assert.True(menu.GetComponent<BBPauseMenuController>().abandonButton.gameObject.activeInHierarchy);
            // A second menu action before Resume must still leave time running and the menu closed
            // once Resume is pressed.
            scene.Action("UI/Menu");
            scene.Press("Resume");
            Assert.Equal(1f, Time.timeScale);
            Assert.False(menu.gameObject.activeInHierarchy);
            Assert.Empty(transitions);
            Assert.True(rvc.enabled);
        }

        [Fact]
        public void AbandonQuitsToTheSettlementWithoutAnError()
        {
            Start();
            // The on-screen menu button pauses the game the same way the UI/Menu action does.
            scene.Press("menuButton");
            Assert.Equal(0f, Time.timeScale);
            scene.Press("Abandon");
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(RegionEndCondition.Quit, rvc.endCondition);
            var (id, data) = transitions.Single();
            Assert.Equal(SceneID.SettlementMain, id);
            Assert.Same(rvc.expeditionData, data.GetData<ExpeditionData>());
            // printed holds the captured log output. Abandoning must log no error line.
            Assert.DoesNotContain("[error]", printed.ToString());
        }
    }
}
