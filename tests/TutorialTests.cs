/*
 * Plays the scripted tutorials on their fixed maps by clicking cube coordinates and pressing named
 * buttons. Phase by phase it checks Granny's lines, the names of the active TutorialPrompt objects
 * and flags such as fightBeastOverride. Talk sets the pace: it advances the engine, settles, then
 * confirms the lines, so each assertion sees exactly the lines one move triggered. Steps taken out
 * of order are deliberate and check that the tutorial redirects the party, for example by sending
 * it back to camp.
 */
using System.Collections.Generic;
using System.Linq;
using BeastBreaker.Dialogue;
using BeastBreaker.Expedition;
using UnityEngine;
using Xunit;

namespace BeastBreaker.Tests
{
    public class TutorialTests : SceneTest
    {
        RegionViewController rvc => scene.rvc;
        /// <summary>
        /// Joins the names of all active prompts with commas, giving "" when none is shown.
        /// </summary>
        string prompt => string.Join(",", Object.FindObjectsOfType<BeastBreaker.Shared.Tutorial.TutorialPrompt>().Select(p => p.name));
        /// <summary>
        /// The settlement nearest the origin; tutorial maps are checked against it whenever the
        /// party is sent back to camp.
        /// </summary>
        Vector3Int settlement => rvc.region.GetClosestObject(Vector3Int.zero, RegionObjectType.Settlement).coords;

        /// <summary>Waits, then confirms every line shown until no dialogue plays; returns the lines.</summary>
        List<string> Talk(int wait = 0)
        {
            // Waiting lets timed events, such as the beast's reveal, play before the lines are
            // read; Settle then processes the pending work.
            EngineHost.Step(wait);
            scene.Settle();
            var lines = new List<string>();
            for (int i = 0; i < 20 && rvc.dialogueController.isPlayingDialogue; i++)
            {
                lines.AddRange(Object.FindObjectsOfType<DialogueOverlayController>().Select(o => o.currentLine).Where(l => l != null));
                scene.Confirm();
            }
            return lines;
        }

        /// <summary>
        /// Coordinates are cube (q, r, s), and the click must be accepted.
        /// </summary>
        void Go(int q, int r, int s) => Assert.True(scene.Click(new Vector3Int(q, r, s)));

        void Craft(string recipe)
        {
            // Selects the recipe by its button name, then crafts it.
            Assert.True(scene.Press(recipe));
            Assert.True(scene.Press("craftButton"));
        }

        void FightToBattle()
        {
            // Clicks the beast's cell until either the sneak or the ambush button can be pressed,
            // at most 8 times; the short-circuit means ambush is tried only when sneak fails. It
            // then expects exactly one transition, into Battle.
            for (int i = 0; i < 8 && !scene.Press("sneakButton") && !scene.Press("ambushButton"); i++) Go(rvc.beast.coords.x, rvc.beast.coords.y, rvc.beast.coords.z);
            Assert.Equal(SceneID.Battle, transitions.Single().scene);
        }

        [Fact]
        public void Tutorial1RunsItsFourPhasesOnTheFixedMap()
        {
            StartRegion("tutorial1", "Tutorial Glade", "tutorial1");
            var beast = rvc.beast;
            // size * 2 + 1 = 5 gives size 2, a map five cells across.
            Assert.Equal(5, rvc.region.size * 2 + 1);
            Assert.All(rvc.region.allCells, c => Assert.True(c.isVisible));
            // Before the reveal the beast is inactive and off its cell, its stats view is
            // transparent, the companions are hidden and strength is Disabled.
            Assert.False(beast.gameObject.activeSelf);
            Assert.Null(rvc.region.GetCell(beast.coords).regionObject);
            Assert.Equal(0, rvc.beastStatsView.GetComponent<CanvasGroup>().alpha);
            Assert.False(rvc.companions.gameObject.activeSelf);
            Assert.Equal(1, rvc.revealDeck.count);
            Assert.Equal(BeastBreaker.Beasts.BeastConditionType.Disabled, rvc.beastStats.strengthModifier.conditionType);
            Assert.Contains("Granny: Click a cell next to you to walk there.", Talk());
            Assert.Equal("BerryPrompt", prompt);
            Go(2, 0, -2);
            Assert.Equal(new[] { "Granny: One! Find another one." }, Talk());
            Assert.Equal("", prompt);
            Go(1, -2, 1);
            // The 60-frame wait lets the reveal play before its line is read.
            Assert.Equal(new[] { "Granny: Look, the beast! Stay out of its way for now." }, Talk(60));
            Assert.True(beast.gameObject.activeSelf);
            Assert.Same(beast, rvc.region.GetCell(beast.coords).regionObject);
            Assert.Equal(1, rvc.beastStatsView.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(new Vector3Int(-2, 2, 0), beast.coords);
            Assert.True(rvc.onlyAllowAdjacentRecon);
            Assert.Equal("ReconPrompt", prompt);
            Go(0, -1, 1);
            Go(-1, 0, 1);
            Go(-1, 1, 0);
            // The third move gives one line and one recon.
            Assert.Single(Talk());
            Assert.Equal(1, rvc.stats.recon.amount);
            // Walking onto the origin this early sends the party back to the settlement and opens
            // the essence crafting step.
            Go(0, 0, 0);
            Assert.Equal(new[] { "Granny: Not yet! Back to camp with you.", "Granny: Craft an essence. It will help you in the fight." }, Talk());
            Assert.Equal(settlement, rvc.avatarCoords);
            Assert.Equal("CraftEssencePrompt", prompt);
            // Closes the crafting menu so the party can walk again.
            Assert.True(scene.Press("backButton"));
            Go(1, -2, 1);
            Go(0, -2, 2);
            Go(1, -2, 1);
            Go(2, -1, -1);
            // The fight stays overridden until the essence is crafted, and crafting clears it.
            Assert.NotNull(beast.fightBeastOverride);
            Craft("Ember Essence");
            Assert.Equal("", prompt);
            Assert.Null(beast.fightBeastOverride);
            Assert.Equal(new[] { "Granny: You're ready. Go and fight it!" }, Talk());
            Assert.True(scene.Press("backButton"));
            FightToBattle();
        }

        [Fact]
        public void Tutorial1EssenceCraftedBeforeTheRevealSkipsPhase3()
        {
            StartRegion("tutorial1", "Tutorial Glade", "tutorial1");
            Talk();
            Go(2, 0, -2);
            Talk();
            Go(1, -2, 1);
            Talk(60);
            // Here the essence is crafted before any recon is gained, so no line follows and the
            // override stays in place.
            Go(0, -2, 2);
            Go(2, -1, -1);
            Craft("Ember Essence");
            Assert.True(scene.Press("backButton"));
            Assert.Empty(Talk());
            Assert.NotNull(rvc.beast.fightBeastOverride);
            // Stepping onto the beast's free neighbours, at most 8 times, until recon is gained
            // ends the phase that was skipped.
            for (int i = 0; i < 8 && rvc.stats.recon.amount == 0; i++)
            {
                var next = rvc.region.GetCell(rvc.beast.coords).neighbors.First(c => c.regionObject == null);
                Go(next.coords.x, next.coords.y, next.coords.z);
            }
            Assert.Contains("Granny: You're ready. Go and fight it!", Talk());
            Assert.Null(rvc.beast.fightBeastOverride);
        }

        [Fact]
        public void Tutorial1StandingOnTheBeastGivesNoRecon()
        {
            StartRegion("tutorial1", "Tutorial Glade", "tutorial1");
            Talk();
            Go(2, 0, -2);
            Talk();
            Go(1, -2, 1);
            Talk(60);
            Go(rvc.beast.coords.x, rvc.beast.coords.y, rvc.beast.coords.z);
            // Clicking the beast's cell sends the party to camp and gives no recon.
            Assert.Equal(new[] { "Granny: Not yet! Back to camp with you." }, Talk());
            Assert.Equal(settlement, rvc.avatarCoords);
            Assert.Equal(0, rvc.stats.recon.amount);
        }

        [Fact]
        public void Tutorial2KeepsThePartyAwayFromCampThenAllowsTheFight()
        {
            StartRegion("tutorial2", "Tutorial Ridge", "tutorial2");
            Assert.Equal(3, rvc.region.size);
            // In this tutorial the beast's cell starts hidden.
            Assert.False(rvc.region.GetCell(rvc.beast.coords).isVisible);
            Assert.Equal(new[] { "Granny: This time the beast is hidden. Go and find it." }, Talk());
            // A move this close to camp is undone, leaving the party on the settlement.
            Go(0, -2, 2);
            Assert.Equal(settlement, rvc.avatarCoords);
            Assert.Equal(new[] { "Granny: Go further than that! The beast won't be that close to camp." }, Talk());
            Go(2, -1, -1);
            Assert.Equal(new[] { "Granny: Found it. Watch which pool it heads for." }, Talk());
            // Cells around the beast are captured before it is clicked, to check afterwards that
            // they were hidden again.
            var near = rvc.region.GetCellsInRange(rvc.beast.coords, 1);
            Go(rvc.beast.coords.x, rvc.beast.coords.y, rvc.beast.coords.z);
            // Take(2) compares only the first two lines and ignores any that follow.
            Assert.Equal(new[] { "Granny: Not so fast. Let's watch it a little longer.", "Granny: It grew stronger from that pool. Now you may fight it." },
                Talk().Take(2));
            Assert.Equal(settlement, rvc.avatarCoords);
            // Cells revealed only by being near the beast are hidden again, while always-visible
            // cells and objects are allowed to stay visible.
            Assert.All(near, c => Assert.False(c.isVisible && !c.alwaysVisible && !(c.regionObject != null && c.regionObject.alwaysVisible)));
            Assert.Contains(rvc.region.stats.beastBuffs, b => b.wasActivated);
            Assert.Null(rvc.beast.fightBeastOverride);
            Assert.True(scene.Press("backButton"));
            FightToBattle();
        }

        [Fact]
        public void Tutorial2AllowsAShortMoveAwayFromElsewhere()
        {
            StartRegion("tutorial2", "Tutorial Ridge", "tutorial2");
            Talk();
            Go(-1, -1, 2);
            Go(0, -2, 2);
            // From (-1, -1, 2) the same cell (0, -2, 2) is allowed and brings no warning.
            Assert.DoesNotContain("Granny: Go further than that! The beast won't be that close to camp.", Talk());
            Assert.Equal(new Vector3Int(0, -2, 2), rvc.avatarCoords);
        }

        [Fact]
        public void ConditionsTutorialTeachesWeaknessThenCraftingBeforeTheFight()
        {
            StartRegion("tutorial2", "Tutorial Ridge", "conditions-tutorial");
            Assert.Equal(1, rvc.revealDeck.count);
            // In the conditions tutorial, weakness carries the Arena condition, and learning it
            // does not use up the single reveal card.
            Assert.Equal(BeastBreaker.Beasts.BeastConditionType.Arena, rvc.beastStats.weaknessModifier.conditionType);
            Assert.False(rvc.companions.gameObject.activeSelf);
            Talk();
            Go(2, -1, -1);
            Assert.Contains("Learned Weakness!", Galnefen.VoStampManager.I.history);
            Assert.Equal(new[] { "Granny: That's its weakness. Now craft something that makes use of it." }, Talk());
            Assert.Equal(1, rvc.revealDeck.count);
            // Heading off before crafting sends the party back to the settlement with the craft
            // prompt.
            Go(2, 0, -2);
            Assert.Equal(new[] { "Granny: Craft a consumable first!", "Granny: Craft a consumable here." }, Talk());
            Assert.Equal(settlement, rvc.avatarCoords);
            Assert.Equal("CraftPrompt", prompt);
            Assert.True(scene.Press("backButton"));
            Go(1, -1, 0);
            Talk();
            Go(0, -3, 3);
            // Berry Bomb is crafted at (0, -3, 3) and clears the fight override.
            Craft("Berry Bomb");
            Assert.Equal(new[] { "Granny: Good. Now go and fight it." }, Talk());
            Assert.Equal("", prompt);
            Assert.Null(rvc.beast.fightBeastOverride);
            Assert.True(scene.Press("backButton"));
            FightToBattle();
        }

        [Fact]
        public void AGenerationRetryKeepsASingleTutorial()
        {
            // A forest generator that may place no beast, so some first attempts are retried.
            var beastRule = BeastBreaker.Example.SceneSetup.Load<GameObject>("prefab/generator/forest").GetComponent<DefaultRegionGenerator>().objects.Single(o => o.type == RegionObjectType.Beast);
            // The rule comes from the loaded forest prefab, which other tests load as well.
            beastRule.minCount = 0;
            try
            {
                // Each try resets the engine and starts a fresh map, up to 30 times, until a retry
                // has been logged.
                for (int i = 0; i < 30 && !printed.ToString().Contains("Retrying"); i++)
                {
                    EngineHost.Reset();
                    StartRegion("forest", "Ridge " + i, "conditions-tutorial");
                }
                Assert.Contains("Map generation failed. Retrying...", printed.ToString());
                // After a retry only one tutorial controller exists.
                Assert.Single(Object.FindObjectsOfType<BeastBreaker.Shared.Tutorial.TutorialController>());
            }
            finally
            {
                // Runs even when an assertion fails, so later tests load a rule that requires one
                // beast.
                beastRule.minCount = 1;
            }
        }

        [Fact]
        public void ConditionsTutorialASecondRevealDuringTheReconDialogueMovesOnOnce()
        {
            StartRegion("tutorial2", "Tutorial Ridge", "conditions-tutorial");
            Talk();
            Go(2, -1, -1);
            // The returned task is discarded; the extra recon runs during the reveal dialogue.
            _ = rvc.PerformRecon(rvc.avatarCoords);
            Talk();
            Go(2, 0, -2);
            // The tutorial moves on only once, giving the same redirect as when only one reveal
            // happened.
            Assert.Equal(new[] { "Granny: Craft a consumable first!", "Granny: Craft a consumable here." }, Talk());
        }
    }
}
