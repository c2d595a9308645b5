/*
 * Checks which dialogue lines play at region events and how companions' held speech-bubble scripts
 * are assigned. Tests start small tutorial or forest regions, move by clicking cube coordinates,
 * and use a companion by pressing its button and then a cell. Talk records each shown line before
 * confirming it, so a returned list gives the exact order of a sequence. Held names the script a
 * companion currently holds, or null.
 */
using System.Collections.Generic;
using System.Linq;
using BeastBreaker.Data;
using BeastBreaker.Dialogue;
using BeastBreaker.Expedition;
using UnityEngine;
using Xunit;

namespace BeastBreaker.Tests
{
    public class DialogueTests : SceneTest
    {
        RegionViewController rvc => scene.rvc;
        DialogueOverlayController[] overlays => Object.FindObjectsOfType<DialogueOverlayController>();
        /// <summary>
        /// SingleOrDefault throws if two overlays show a line at once, so a doubled dialogue fails
        /// the test. It returns null when no line is showing.
        /// </summary>
        string line => overlays.Select(o => o.currentLine).SingleOrDefault(l => l != null);
        Companion Of(CompanionId id) => rvc.companions.companions.Single(c => c.id == id);
        /// <summary>
        /// The null-conditional gives null for a companion holding no script instead of throwing.
        /// </summary>
        string Held(CompanionId id) => Of(id).dialogueScript?.id;

        List<string> Talk()
        {
            var lines = new List<string>();
            // Capped at 20 confirms, so a dialogue that never ends cannot hang the test.
            for (int i = 0; i < 20 && rvc.dialogueController.isPlayingDialogue; i++)
            {
                lines.Add(line);
                scene.Confirm();
            }
            return lines;
        }

        /// <summary>
        /// Cube coordinates: every call in these tests passes a triple that sums to zero, and the
        /// click must be accepted.
        /// </summary>
        void Go(int q, int r, int s) => Assert.True(scene.Click(new Vector3Int(q, r, s)));

        void GoTo(RegionObjectType type)
        {
            // Freezing the beast keeps it still while the avatar walks. Single throws unless the
            // region holds exactly one object of the type.
            rvc.beast.isFrozen = true;
            var c = rvc.region.GetAllObjectsOfType(type).Single().coords;
            Go(c.x, c.y, c.z);
        }

        void Use(string companion, int q, int r, int s)
        {
            Assert.True(scene.Press(companion));
            Go(q, r, s);
        }

        [Fact]
        public void RegionStartPlaysGrannysLinesOnConfirmWhileTheMapWaits()
        {
            StartRegion("tutorial2", "Tutorial Ridge", companions: new[] { "granny", "poppy" });
            Assert.Equal("Granny: The forest is quiet today. Too quiet.", line);
            var start = rvc.avatarCoords;
            // A click during dialogue is accepted but must not move the avatar.
            Go(-1, -1, 2);
            Assert.Equal(start, rvc.avatarCoords);
            scene.Confirm();
            Assert.Equal("Granny: Find the beast's trail, and mind the pools.", line);
            scene.Confirm();
            Assert.Empty(overlays);
            Assert.False(rvc.dialogueController.isPlayingDialogue);
            // After the opening, Poppy holds her bubble, Granny holds nothing, and exactly one
            // button shows a bubble.
            Assert.Equal("poppy-bubble", Held(CompanionId.Poppy));
            Assert.Null(Held(CompanionId.Granny));
            Assert.Single(rvc.companions.view.GetComponentsInChildren<CompanionButtonView>(), b => b.speechBubble.gameObject.activeSelf);
            Go(-1, -1, 2);
            Assert.Equal(new Vector3Int(-1, -1, 2), rvc.avatarCoords);
        }

        [Fact]
        public void MaterialGainAndTheRevealedBeastEachPlayOnce()
        {
            StartRegion("tutorial2", "Tutorial Ridge", companions: new[] { "granny" });
            Talk();
            Go(2, -1, -1);
            // A single move plays the material-gain line and then the beast-reveal line, in that
            // order.
            Assert.Equal(new[] { "Granny: Berries! We can craft with these back at camp.", "Granny: There it is! Don't let it reach the camp." }, Talk());
            Assert.True(rvc.region.GetCell(rvc.beast.coords).isVisible);
            // A second pickup brings materials to 4 but plays nothing, so each of those events
            // speaks only once.
            Go(1, -1, 0);
            Assert.Equal(4, rvc.stats.materials.amount);
            Assert.Empty(Talk());
        }

        [Fact]
        public void CompanionUseGivesBubblesButNeverReplacesAHeldOne()
        {
            StartRegion("tutorial2", "Tutorial Ridge", companions: new[] { "poppy", "jonquil" });
            Assert.Empty(overlays);
            Use("Jonquil", -1, -1, 2);
            Assert.Equal("jonquil-bubble", Held(CompanionId.Jonquil));
            Assert.Equal("poppy-bubble", Held(CompanionId.Poppy));
            // Pressing a bubble plays its two lines and, as the next assertion shows, empties
            // Poppy's held script.
            Assert.True(scene.Press("speechBubble"));
            Assert.Equal(2, Talk().Count);
            Assert.Null(Held(CompanionId.Poppy));
            // Poppy's used script fills her now-empty slot, while Jonquil's held bubble is left in
            // place.
            Use("Poppy", -1, -1, 2);
            Assert.Equal("poppy-used", Held(CompanionId.Poppy));
            Assert.Equal("jonquil-bubble", Held(CompanionId.Jonquil));
        }

        [Fact]
        public void CraftingFiresCrafted()
        {
            StartRegion("tutorial2", "Tutorial Ridge", companions: new[] { "granny" });
            Talk();
            Go(2, -1, -1);
            Talk();
            Go(1, -1, 0);
            // The last click is expected to open the shop, since the next presses pick a recipe
            // and craft it.
            Go(0, -3, 3);
            Assert.True(scene.Press("Berry Bomb"));
            Assert.True(scene.Press("craftButton"));
            Assert.Equal(new[] { "Granny: That should come in handy." }, Talk());
        }

        [Fact]
        public void FoundClueFiresAfterTheClueViewCloses()
        {
            StartRegion("forest", "Mossy Hollow", clueQuest: "clue-hunt");
            GoTo(RegionObjectType.Clue);
            // No line plays while the clue view is open; the Confirm closes it, and only then does
            // the clue line play.
            Assert.Null(line);
            scene.Confirm();
            Assert.Equal(new[] { "Granny: A clue! Keep it safe." }, Talk());
        }

        [Fact]
        public void RescuePlaysTheCharactersDialogue()
        {
            StartRegion("forest", "Mossy Hollow", "rescue-mallow");
            GoTo(RegionObjectType.Character);
            Assert.StartsWith("Mallow:", line);
        }

        [Fact]
        public void LossFiresItsDialogueAndRegionCompleteForPresentCompanionsOnly()
        {
            StartRegion("tutorial1", "Tutorial Glade", companions: new[] { "alchemilla" });
            Assert.Empty(overlays);
            // Steps back and forth between two cells, at most 12 times, until an end condition is
            // set. The run must end with the settlement destroyed.
            for (int i = 0; i < 12 && rvc.endCondition == RegionEndCondition.None; i++) Go(2 - i % 2, -2, i % 2);
            Assert.Equal(RegionEndCondition.SettlementDestroyed, rvc.endCondition);
            Assert.Equal("Granny: The camp... we were too slow.", line);
            // Only Alchemilla is in the party, so she is the one holding a region-complete script.
            Assert.Equal("alchemilla-region-complete", Held(CompanionId.Alchemilla));
            Assert.True(rvc.gameOverView.view.gameObject.activeInHierarchy);
            Talk();
            // Playing out the lines starts no scene change; only the final Confirm moves to
            // SettlementMain.
            Assert.Empty(transitions);
            scene.Confirm();
            Assert.Equal(SceneID.SettlementMain, transitions.Single().scene);
        }
    }
}
