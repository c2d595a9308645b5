/*
 * Checks the state right after a region starts: generation, the party's place on the settlement,
 * initial visibility and fog, and how a cell view behaves when it is bound to another cell while
 * inactive. Both facts start the forest map "Mossy Hollow" and read its state through scene.rvc.
 */
using System.Linq;
using BeastBreaker.Expedition;
using UnityEngine;
using Xunit;

namespace BeastBreaker.Tests
{
    public class RegionStartTests : SceneTest
    {
        [Fact]
        public void OnReceivedDataGeneratesTheRegionWithThePartyOnTheSettlement()
        {
            StartRegion("forest", "Mossy Hollow");
            var rvc = scene.rvc;
            var region = rvc.region;
            // Generation succeeds on the first attempt, so no retry has reshaped the map.
            Assert.Contains("Succeeded in generating region after 0 attempts", printed.ToString());
            // A hex region of radius 4 has 1 + 3·4·5 = 61 cells.
            Assert.Equal(61, region.allCells.Count);
            Assert.Equal(region.GetAllObjectsOfType(RegionObjectType.Settlement).Single().coords, rvc.avatarCoords);
            Assert.True(rvc.isOnSettlement);
            Assert.Same(region.GetAllObjectsOfType(RegionObjectType.Beast).Single(), rvc.beast);
            foreach (var cell in region.allCells)
            {
                bool near = region.GetDistance(cell.coords, rvc.avatarCoords) <= 1;
                // A cell is visible when it is within one step of the party or holds an
                // always-visible object, but only the first kind counts as already seen.
                Assert.Equal(near || cell.regionObject != null && cell.regionObject.alwaysVisible, cell.isVisible);
                Assert.Equal(near, cell.wasVisible);
                Assert.NotNull(rvc.view.GetViewForCell(cell));
                // An object's fog sprite is active exactly while its cell is hidden.
                if (cell.regionObject != null && cell.regionObject.fogSprite != null)
                    Assert.Equal(!cell.isVisible, cell.regionObject.fogSprite.gameObject.activeSelf);
            }
            Assert.Equal(rvc.view.CoordsToWorld(rvc.avatarCoords), rvc.party.transform.localPosition);
        }

        [Fact]
        public void ACellViewBoundAgainWhileInactiveCoversTheNewCellAndWaitsForEnable()
        {
            StartRegion("forest", "Mossy Hollow");
            var rvc = scene.rvc;
            var hidden = rvc.region.allCells.Where(c => !c.isVisible).ToArray();
            var view = rvc.view.GetViewForCell(hidden[0]);
            hidden[0].SetVisible(true);
            // Sixty frames let the reveal finish, so both overlays of the first cell are off
            // before the view is reused.
            EngineHost.Step(60);
            Assert.False(view.fogOfWar.gameObject.activeSelf || view.unexplored.gameObject.activeSelf);
            view.gameObject.SetActive(false);
            view.SetCell(hidden[1], rvc.view);
            // A view bound while inactive covers its new cell at once, with both overlays active
            // and fully opaque, and does not wait for a fade.
            Assert.All(new[] { view.fogOfWar, view.unexplored }, s => Assert.True(s.gameObject.activeSelf && s.color.a == 1));
            hidden[1].SetVisible(true);
            scene.Settle();
            // Unity logs this message when a coroutine is started on an inactive object, so its
            // absence shows the reveal waited for the view to be enabled.
            Assert.DoesNotContain("Coroutine couldn't be started", printed.ToString());
        }
    }
}
