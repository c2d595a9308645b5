/*
 * Exercises the settlement crafting shop through simulated input. Each test starts a map, sets the
 * party's materials and clicks the settlement under the avatar to open the shop, then selects
 * recipes and presses craft or confirms. Expected names and costs come from Book, which lists the
 * biome's craftable essences followed by its consumables, so the assertions follow the data rather
 * than fixed numbers. Results are read back from the party stats (materials, consumable slots and
 * one essence) and from the recipe rows, the details panel and the stats panel, which must mirror
 * those stats.
 */
using System.Collections.Generic;
using System.Linq;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using BeastBreaker.Resources;
using Galnefen;
using Galnefen.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BeastBreaker.Tests
{
    public class CraftingTests : MapTest
    {
        /// <summary>
        /// Rows with no data are dropped, so only rows that carry a recipe are counted or compared.
        /// </summary>
        IEnumerable<TrackingRecipeView> Recipes => Menu.GetComponentsInChildren<TrackingRecipeView>().Where(v => v.data != null);
        /// <summary>
        /// Reads displayName through the Get helper, so one function serves both essence and
        /// consumable data without a shared type.
        /// </summary>
        static string Name(object data) => ((Object)data).Get<string>("displayName");
        /// <summary>
        /// The price is parsed from the row's materialCost label, so a label that is not a plain
        /// integer makes int.Parse throw and fails the test.
        /// </summary>
        static int Cost(TrackingRecipeView v) => int.Parse(v.Get<ResourceView>("materialCost").text);

        /// <summary>
        /// Essences come first and are never hidden, and consumables follow with their
        /// hideUntilUnlockConditions flag. The order matters because tests compare this sequence
        /// with the shop's row order.
        /// </summary>
        IEnumerable<(string name, int cost, bool hidden)> Book => Data.craftableEssences.Select(e => (e.displayName, e.craftCost, false))
            .Concat(Data.craftableConsumables.Select(c => (c.displayName, c.craftCost, c.hideUntilUnlockConditions)));

        /// <summary>
        /// First throws when the name is missing from the book, so a misspelled item fails loudly
        /// instead of pricing at zero.
        /// </summary>
        int Price(string name) => Book.First(x => x.name == name).cost;
        string DetailsName => Menu.Get<Component>("detailsView").Get<TextView>("nameText").text;

        /// <summary>Sets the materials and clicks the settlement the party stands on.</summary>
        void OpenShop(int materials)
        {
            rvc.stats.materials.SetAmount(materials);
            Assert.True(scene.Click(rvc.avatarCoords));
            Assert.True(Open);
        }

        void Craft(string name)
        {
            // Both steps are asserted, so a recipe missing from the shop fails here rather than in
            // a later materials check.
            Assert.True(scene.Select(name));
            Assert.True(scene.Press("craftButton"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheShopListsTheBiomeRecipesWithTheirCostsAndGreysOutWhatCantBePaid(bool unlocked)
        {
            // With conditions off, hidden consumables must be absent from the shop. With them on,
            // every book entry must appear, in book order.
            Begin(conditions: unlocked);
            OpenShop(3);
            // Guards the theory itself: without a hidden recipe in the data, the two cases would
            // assert the same thing.
            Assert.Contains(Book, x => x.hidden);
            Assert.Equal(Book.Where(x => unlocked || !x.hidden).Select(x => (x.name, x.cost)), Recipes.Select(v => (Name(v.data), Cost(v))));
            // With 3 materials a row is usable exactly when its cost is at most 3. For example, a
            // cost of 3 stays usable while a cost of 4 is greyed out.
            Assert.All(Recipes, v => Assert.Equal(Cost(v) <= 3, v.Get<ToggleButton>("toggleButton").isUsable));
        }

        /// <summary>
        /// One case per prompt: no materials gives costWarning, and both slots filled gives
        /// inventoryFullWarning for a consumable. The third case shows that full slots do not block
        /// an essence, which still gets craftPrompt.
        /// </summary>
        [Theory]
        [InlineData("Frost Essence", 0, false, "costWarning")]
        [InlineData("Root Tonic", 9, true, "inventoryFullWarning")]
        [InlineData("Frost Essence", 9, true, "craftPrompt")]
        public void SelectingShowsTheDetailsAndOnePromptAndConfirmCraftsOnlyUnderTheCraftPrompt(string item, int materials, bool full, string prompt)
        {
            Begin();
            // Filling the first two slots is what the shop treats as a full inventory.
            if (full) rvc.stats.consumables[0] = rvc.stats.consumables[1] = Data.craftableConsumables[0];
            OpenShop(materials);
            Assert.True(scene.Select(item));
            Assert.Equal(item, DetailsName);
            Assert.Equal(prompt, Prompt);
            scene.Confirm();
            // Only the craft prompt spends. For example, Frost Essence with 9 materials leaves 9
            // minus its price and becomes the essence, while under a warning the materials stay at
            // their start value.
            bool crafted = prompt == "craftPrompt";
            Assert.Equal(crafted ? materials - Price(item) : materials, (int)rvc.stats.materials);
            Assert.Equal(crafted, rvc.stats.essence != null && rvc.stats.essence.displayName == item);
        }

        [Fact]
        public void CraftingPaysFillsTheTwoSlotsInTurnReplacesTheEssenceAndRefreshesThePanel()
        {
            Begin(companions: new[] { "granny", "mallow" });
            OpenShop(20);
            // The two consumables fill the slots in turn, and the second essence replaces the
            // first. The 20 materials must cover the sum of all four prices.
            var items = new[] { "Berry Bomb", "Smoke Pouch", "Ember Essence", "Frost Essence" };
            Craft(items[0]);
            Assert.True(rvc.dialogueController.isPlayingDialogue);
            foreach (var item in items.Skip(1)) Craft(item);
            Assert.Equal(20 - items.Sum(Price), (int)rvc.stats.materials);
            // The third entry stays null after two consumables, and that state is what makes Root
            // Tonic show the full-inventory warning below.
            Assert.Equal(new[] { items[0], items[1], null }, rvc.stats.consumables.Select(c => c?.displayName));
            Assert.Equal(items[3], rvc.stats.essence.displayName);
            // Each slot view must hold the very object in its stat slot, null included, which
            // shows that the panel refreshed after every craft.
            Assert.Equal(rvc.stats.consumables.Cast<object>(), rvc.statsView.consumableViews.Select(v => v.Get("consumableData")));
            Assert.Same(rvc.stats.essence, rvc.statsView.essenceView.Get("essenceData"));
            Assert.True(scene.Select("Root Tonic"));
            Assert.Equal("inventoryFullWarning", Prompt);
            // Once the slots are full, no consumable row is usable whatever its cost.
            Assert.DoesNotContain(Recipes, v => v.data is BeastBreaker.Data.ConsumableData && v.Get<ToggleButton>("toggleButton").isUsable);
        }

        [Theory]
        [InlineData("back")]
        [InlineData("cancel")]
        [InlineData("background")]
        public void BackCancelOrTheBackgroundClosesTheShopAndTheReopenedShopCraftsItsFirstRecipeOnConfirm(string how)
        {
            Begin();
            OpenShop(10);
            Assert.True(scene.Select("Ember Essence"));
            if (how == "back") Assert.True(scene.Press("backButton"));
            else if (how == "cancel") scene.Cancel();
            else { Menu.Get<Button>("backgroundButton").onClick.Invoke(); scene.Settle(); }
            Assert.False(Open || scene.isResolving);
            OpenShop(10);
            // After reopening, the details show Ember Essence again, and Confirm charges its price
            // from the 10 materials.
            Assert.Equal("Ember Essence", DetailsName);
            scene.Confirm();
            Assert.Equal(10 - Price("Ember Essence"), (int)rvc.stats.materials);
        }

        [Fact]
        public void TheConfirmThatMovesTheCraftedLineOnCraftsNothingAndTheNextCraftsOnce()
        {
            Begin(companions: new[] { "granny", "mallow" });
            OpenShop(20);
            Craft("Ember Essence");
            int left = 20 - Price("Ember Essence");
            Assert.True(rvc.dialogueController.isPlayingDialogue);
            // Quiet ends the dialogue that crafting started. The materials must still equal left,
            // so dismissing the crafted line did not craft again.
            Quiet();
            Assert.False(rvc.dialogueController.isPlayingDialogue);
            Assert.Equal(left, (int)rvc.stats.materials);
            scene.Confirm();
            // The next Confirm crafts exactly once, taking one more Ember Essence price, and
            // starts no new dialogue.
            Assert.Equal(left - Price("Ember Essence"), (int)rvc.stats.materials);
            Assert.False(rvc.dialogueController.isPlayingDialogue);
        }
    }
}
