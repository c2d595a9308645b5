/*
 * Checks the region's side panels through the same input the player uses. It covers the stats
 * panel with materials, consumables and essence, the recipes and equipment menus opened from it,
 * the beast traits view filled in by recon, the corruption pool list, tile hover info, and the
 * ritual site with its direction arrows. Inherited helpers set up and move the party. FocusPanel
 * drives the gamepad cursor off the map so the panel's toggle group takes focus, and Tip selects a
 * control and returns the tooltip it shows. Several tests end by checking that focus returns to
 * the toggle that opened a menu.
 */
using System.Collections.Generic;
using System.Linq;
using BeastBreaker.Beasts;
using BeastBreaker.Data.Equipment;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using BeastBreaker.RegionObjects;
using BeastBreaker.Resources;
using BeastBreaker.UI;
using Galnefen;
using Galnefen.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BeastBreaker.Tests
{
    public class PanelTests : MapTest
    {
        RegionStatsView Stats => rvc.statsView;
        ToggleButtonGroup Group => Stats.buttonGroup;
        RitualLocationViewController Ritual => rvc.ritualLocationViewController;
        static string T(Component c, string field) => c.Get<TextView>(field).text;

        /// <summary>
        /// Maps each condition type to the title its trait slot and tooltip show once revealed.
        /// </summary>
        static readonly Dictionary<BeastConditionType, string> tooltipTitles = new Dictionary<BeastConditionType, string>
        {
            [BeastConditionType.Damaged] = "Taunt", [BeastConditionType.Attack] = "Stun",
            [BeastConditionType.Defense] = "Scar", [BeastConditionType.Indirect] = "Drain",
        };

        string Tip(string button, ShowTooltipWhenSelected view)
        {
            // Asserts the select succeeded first, so a missing control fails here and not on a
            // stale tooltip.
            Assert.True(scene.Select(button));
            return view.tooltip;
        }

        /// <summary>Pushes the gamepad cursor past the map's left edge, which focuses the stats panel.</summary>
        void FocusPanel()
        {
            int n = region.size;
            // These are the x positions of the two outermost cells on opposite ends of one axis.
            // Moving by twice their spread leftward pushes the cursor past the left edge from
            // anywhere on the map. For example, left -5 and right 5 give a move of -20.
            float left = rvc.view.CoordsToWorld(new Vector3Int(-n, n, 0)).x, right = rvc.view.CoordsToWorld(new Vector3Int(n, -n, 0)).x;
            rvc.cursor.Move(new Vector2(2 * (left - right), 0));
            scene.Settle();
            Assert.True(Group.isFocused);
            Assert.False(rvc.cursor.gameObject.activeSelf);
        }

        /// <summary>
        /// Maps each direction indicator back to the cell under it, sorted by (x, y) so the list
        /// compares to expected cells whatever the child order.
        /// </summary>
        List<Vector3Int> Arrows() => Ritual.GetComponentsInChildren<RitualLocationDirectionIndicator>()
            .Select(a => rvc.view.GetCellAtPoint(a.transform.position).coords).OrderBy(c => (c.x, c.y)).ToList();

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StatsPanelShowsMaterialsAndItemsWithTooltipsAndTheThirdSlotOnlyWithMallow(bool mallow)
        {
            // Mallow as a companion enables the third consumable slot.
            Begin(companions: mallow ? new[] { "mallow" } : null);
            Assert.Same(SceneSetup.Load<Sprite>((string)Data.materialsIcon.RuntimeKey), Stats.materialIcon.sprite);
            rvc.stats.materials.SetAmount(4);
            Assert.Equal("4", Stats.materialView.text);
            Assert.Equal(new[] { true, true, mallow }, Stats.consumableViews.Select(v => v.gameObject.activeSelf));
            var (item, essence) = (Data.craftableConsumables[0], Data.craftableEssences[0]);
            rvc.stats.consumables[1] = item;
            rvc.stats.essence = essence;
            // The stats were written directly, so the update event is raised by hand and the scene
            // settled before the views are read.
            rvc.stats.onUpdateItems();
            scene.Settle();
            Assert.Same(item, Stats.consumableViews[1].Get("consumableData"));
            Assert.Equal($"{item.displayName}: {item.effectDescription}", Tip("consumable2", Stats.consumableViews[1]));
            // An empty slot shows no tooltip.
            Assert.Null(Tip("consumable1", Stats.consumableViews[0]));
            Assert.Equal($"{essence.displayName}: {essence.description}", Tip("essenceView", Stats.essenceView));
        }

        [Fact]
        public void RecipesButtonAwayFromTheSettlementRefusesCraftingThenFocusComesBack()
        {
            Begin();
            // Stepping off the settlement makes crafting refuse essences with settlementWarning.
            Go(FreeNeighbour());
            rvc.stats.materials.SetAmount(20);
            // Both consumable slots are filled, so choosing another consumable gives
            // inventoryFullWarning.
            rvc.stats.consumables[0] = rvc.stats.consumables[1] = Data.craftableConsumables[0];
            FocusPanel();
            Assert.True(scene.Press("localRecipesButton"));
            Assert.True(Open);
            Assert.False(Group.isFocused);
            Assert.True(scene.Select(Data.craftableConsumables[1].displayName));
            Assert.Equal("inventoryFullWarning", Prompt);
            Assert.True(scene.Select(Data.craftableEssences[0].displayName));
            Assert.Equal("settlementWarning", Prompt);
            scene.Confirm();
            // Confirming the warning crafts nothing, so no essence is set.
            Assert.Null(rvc.stats.essence);
            Assert.True(scene.Press("backButton"));
            Assert.True(Group.isFocused);
            Assert.Same(Stats.localRecipesButton, Group.selectedToggle);
        }

        [Fact]
        public void SettingTheRegionAgainOpensTheRecipesOncePerPress()
        {
            Begin();
            // SetRegion runs a second time on purpose. One press must still open the recipes
            // exactly once.
            Stats.SetRegion(region);
            int opened = 0;
            rvc.recipesViewController.onOpened += () => opened++;
            Assert.True(scene.Press("localRecipesButton"));
            Assert.Equal(1, opened);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EquipmentMenuShowsTheLoadoutInspectsTheSelectedItemAndClosesOnContinue(bool armorUpgraded)
        {
            Begin();
            // Sets up an avatar with a sword, a bow and leather armour.
            scene.SetUpAvatar(null, new[] { "sword", "bow" }, "leather");
            var equipment = GlobalGameData.I.avatarData.equipment;
            if (armorUpgraded) equipment.upgradedEquipment.Add(equipment.armor);
            FocusPanel();
            Assert.True(scene.Press("equipmentButton"));
            var view = Stats.equipmentMenu.view;
            Assert.True(view.isOpen);
            // Button labels list the equipped weapons in order, then the armour. Empty labels are
            // skipped.
            Assert.Equal(equipment.equippedWeapons.Select(w => w.displayName).Append(equipment.armor.displayName),
                view.buttonGroup.GetComponentsInChildren<TextView>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)));
            Equipment item = equipment.equippedWeapons.First();
            // In the upgraded case the armour is inspected instead, and its text gains "
            // (upgraded)".
            if (armorUpgraded)
            {
                Assert.True(scene.Select("armorView"));
                item = equipment.armor;
            }
            scene.Action("UI/Inspect");
            var inspector = Object.FindObjectsOfType<InspectEquipmentController>().Single();
            Assert.Equal($"{item.displayName}{(armorUpgraded ? " (upgraded)" : "")}: {item.description}", inspector.shownText);
            var start = rvc.avatarCoords;
            // A map click while the inspector is open must not move the party.
            scene.Click(rvc.region.GetCell(start).neighbors.First(c => c.regionObject == null).coords);
            Assert.Equal(start, rvc.avatarCoords);
            // Cancel closes only the inspector, leaving the equipment menu open. A second cancel
            // or the close button then closes it.
            scene.Cancel();
            Assert.Empty(Object.FindObjectsOfType<InspectEquipmentController>());
            Assert.True(view.isOpen);
            if (armorUpgraded) scene.Cancel();
            else Assert.True(scene.Press("closeButton"));
            Assert.False(view.isOpen);
            Assert.True(Group.isFocused);
            Assert.Same(Stats.equipmentButton, Group.selectedToggle);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BeastTraitsStayUnknownUntilReconAndTheConditionSlotsOnlyShowWhenInPlay(bool conditions)
        {
            Begin(conditions: conditions);
            var traits = rvc.beastStatsView;
            var element = traits.Get<BeastElementView>("elementView");
            var slots = new[] { "strengthView", "weaknessView" }.Select(f => traits.Get<TrackingBeastTraitView>(f)).ToArray();
            string[] Values() => new[] { "lvlView", "ramView", "atkView", "grwView" }.Select(f => traits.Get<ResourceView>(f).text).ToArray();
            Assert.Equal(rvc.beastIdentity.displayName, T(traits, "nameLabel"));
            Assert.Equal("?", element.element.displayName);
            Assert.All(Values(), v => Assert.Equal("?", v));
            Assert.All(slots, s => Assert.Equal(conditions, s.gameObject.activeSelf));
            if (conditions)
            {
                Assert.All(slots, s => Assert.Equal("Unknown", T(s, "label")));
                Assert.StartsWith("Unknown: ", Tip("strengthView", slots[0]));
            }
            // In a corner every cell beside the beast may hold an object: empty the nearest one the party can reach.
            var around = Cell(rvc.beast.coords).neighbors;
            // If no empty neighbour of the beast is reachable, the object is cleared from the
            // nearest neighbour that is reachable when that cell itself counts as passable.
            if (!around.Any(c => c.regionObject == null && region.GetPath(Here, c) != null))
                region.DestroyObject(around.Where(c => region.GetPath(Here, c, x => x.coords == c.coords || !x.blocksPath) != null).OrderBy(c => Dist(c, Here)).First().regionObject);
            // Up to nine moves, each to the nearest empty reachable cell beside the beast, or else
            // the nearest free cell. This runs until the reveal deck is empty, and the cap ends
            // the loop if it never empties.
            for (int i = 0; i < 9 && rvc.revealDeck.count > 0; i++)
                Go(around.Where(c => c != Here && c.regionObject == null && region.GetPath(Here, c) != null)
                    .OrderBy(c => Dist(c, Here)).FirstOrDefault() ?? NearestFree());
            Assert.Equal(0, rvc.revealDeck.count);
            var s = rvc.beastStats;
            // The four views lvl, ram, atk and grw show level, aggro, strength and defense, in
            // that order.
            Assert.Equal(new[] { s.level, s.aggro, s.strength, s.defense }.Select(r => r.ToString()), Values());
            Assert.Same(rvc.beastIdentity.element, element.element);
            if (!conditions) return;
            var modifiers = new[] { s.strengthModifier, s.weaknessModifier };
            var names = new[] { "strengthView", "weaknessView" };
            for (int i = 1; i >= 0; i--)
            {
                // Each revealed slot's label and tooltip title come from tooltipTitles, keyed by
                // the modifier's condition type.
                var title = tooltipTitles[modifiers[i].conditionType];
                Assert.Equal(title, T(slots[i], "label"));
                Assert.StartsWith(title + ": ", Tip(names[i], slots[i]));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BeastStatsSetAgainAfterRevealAllStartUnknown(bool conditions)
        {
            Begin(conditions: conditions);
            var traits = rvc.beastStatsView;
            traits.RevealAll();
            Assert.Equal(rvc.beastStats.level.ToString(), traits.Get<ResourceView>("lvlView").text);
            // Setting the stats again after RevealAll hides every value behind "?" once more.
            traits.SetBeastStats(rvc.beastIdentity.displayName, rvc.beastStats, rvc.beastIdentity.element);
            Assert.Equal("?", traits.Get<ResourceView>("lvlView").text);
            if (conditions)
                Assert.All(new[] { "strengthView", "weaknessView" }, f => Assert.Equal("Unknown", T(traits.Get<TrackingBeastTraitView>(f), "label")));
        }

        [Fact]
        public void PoolPanelShowsUnknownThenTheDiscoveredBuffThenAbsorbed()
        {
            Begin();
            var views = rvc.trackingCorruptionPoolsViewController.GetComponentsInChildren<TrackingCorruptionPoolView>();
            var buffs = rvc.stats.beastBuffs;
            Assert.Equal(buffs.Length, views.Length);
            Assert.All(views, v => Assert.Equal("Unknown", T(v, "label")));
            var pools = All(RegionObjectType.CorruptionPool).Cast<CorruptionPool>().ToList();
            // A pool with a cell beside it, far from the party and beside no other pool, for the beast (emptied first).
            var (eaten, next) = pools.SelectMany(p => Cell(p.coords).neighbors.Select(c => (p, c))).First(x => x.c.regionObject != rvc.beast &&
                Dist(x.c, Here) > 2 && region.GetCellsInRange(x.c.coords, 1).Count(y => y.regionObject is CorruptionPool) == 1);
            var shown = pools.First(p => p != eaten);
            var seen = shown.crystalIndex;
            // Making another pool's cell visible discovers that pool's buff, so its row shows the
            // buff's name and icon.
            Cell(shown.coords).SetVisible(true);
            scene.Settle();
            // The expected name is the unabsorbed tooltip title from the view's own buff table
            // entry for that buff type.
            var name = views[seen].Get<TrackingCorruptionPoolView.BuffData[]>("buffData").First(b => b.type == buffs[seen].type).unabsorbedTooltip.details.title;
            Assert.Equal(name, T(views[seen], "label"));
            Assert.Same(rvc.GetBeastBuffSprite(buffs[seen].type), views[seen].Get<Image>("icon").sprite);
            // Crystal index seen is selected as the CorruptionPool control at index seen + 1.
            Assert.StartsWith(name + ": ", Tip("CorruptionPool", seen + 1, views[seen]));
            if (next.regionObject != null) region.DestroyObject(next.regionObject);
            // The beast goes beside the chosen pool and is unfrozen. It eats that pool on the
            // party's next move.
            region.MoveObject(rvc.beast, next.coords);
            rvc.beast.isFrozen = false;
            Go(FreeNeighbour());
            Assert.True(buffs[eaten.crystalIndex].wasActivated);
            // A pool eaten before it was discovered shows as "Unknown (absorbed)". The row that
            // was only seen stays unabsorbed.
            Assert.Equal("Unknown (absorbed)", T(views[eaten.crystalIndex], "label"));
            Assert.True(views[eaten.crystalIndex].Get<GameObject>("absorbedObject").activeSelf);
            Assert.False(views[seen].Get<GameObject>("absorbedObject").activeSelf);
        }

        string Tip(string button, int index, ShowTooltipWhenSelected view)
        {
            Assert.True(scene.Select(button, index));
            return view.tooltip;
        }

        [Fact]
        public void TileInfoNamesTheLastSeenObjectOrSaysUnknownOrEmptyAndHidesOverThePanels()
        {
            Begin();
            var tile = rvc.tileInfoView;
            // Hovers the cell and joins the tile's name and description, so one string checks
            // both.
            string Info(RegionCell c)
            {
                Assert.True(scene.Hover(c.coords));
                return $"{T(tile, "nameLabel")} - {T(tile, "descriptionLabel")}";
            }
            var camp = Here.regionObject;
            Assert.Equal($"{camp.displayName} - {camp.description}", Info(Here));
            Assert.Equal("Unknown - You haven't seen this tile yet.", Info(region.allCells.First(c => !c.wasVisible && !c.isVisible)));
            Assert.Equal("Empty - Nothing was here when you last saw it.", Info(FreeNeighbour()));
            FocusPanel();
            // While the stats panel has focus, the tile info is blank.
            Assert.True(string.IsNullOrEmpty(T(tile, "nameLabel")));
        }

        [Fact]
        public void TheRitualSiteGoesOnACellWithoutASettlementObstacleOrPool()
        {
            Begin();
            var banned = new[] { RegionObjectType.Settlement, RegionObjectType.Obstacle, RegionObjectType.Obstacle2, RegionObjectType.CorruptionPool };
            // The site is placed 40 times. Each time it must avoid the banned types, and its view
            // must sit exactly on the chosen cell.
            for (int i = 0; i < 40; i++)
            {
                rvc.SpawnRitualLocation();
                var site = Ritual.Get<RegionCell>("ritualCell");
                Assert.False(site.regionObject != null && banned.Contains(site.regionObject.type));
                Assert.Equal(rvc.view.GetViewForCell(site).transform.position, Ritual.Get<GameObject>("ritualLocationView").transform.position);
            }
        }

        [Fact]
        public void ArrowsLineUpWithTheRitualSiteAndStandingOnItLetsThePartyPerformIt()
        {
            Begin();
            var step = FreeNeighbour();
            // Finds a direction and a distance from 2 to 9 where the cell along it exists, is
            // empty and is reachable. That direction becomes the axis the arrows are expected on.
            var (axis, site) = Region.neighborDirs.SelectMany(d => Enumerable.Range(2, 8).Select(k => (d, c: Cell(step.coords + d * k))))
                .First(x => x.c != null && x.c.regionObject == null && region.GetPath(step, x.c) != null);
            Ritual.SpawnRitualLocation(site);
            Go(step);
            // Walks up to nine cells each way along the axis, stopping at the map edge. Visible
            // cells always get arrows. Cells only remembered get one unless they hold an Obstacle.
            var expected = new[] { axis, -axis }.SelectMany(d => Enumerable.Range(1, 9).Select(k => Cell(step.coords + d * k)).TakeWhile(c => c != null))
                .Where(c => c.isVisible || c.wasVisible && (c.regionObject == null || c.regionObject.type != RegionObjectType.Obstacle))
                .Select(c => c.coords).OrderBy(c => (c.x, c.y));
            Assert.NotEmpty(expected);
            Assert.Equal(expected, Arrows());
            var perform = Ritual.Get<ToggleButton>("performButton");
            // The perform button stays hidden until the party stands on the site.
            Assert.False(perform.gameObject.activeInHierarchy);
            Go(site);
            // Standing on the site removes every arrow.
            Assert.Empty(Arrows());
            Assert.True(scene.Press("performButton"));
            Assert.Same(Ritual.Get("arcaneEssence"), rvc.stats.essence);
            Assert.Same(rvc.stats.essence, Stats.essenceView.Get("essenceData"));
            // Performing gives the site's arcane essence and clears the ritual cell, so the site
            // is used once.
            Assert.Null(Ritual.Get("ritualCell"));
            Assert.False(perform.gameObject.activeInHierarchy);
        }
    }
}
