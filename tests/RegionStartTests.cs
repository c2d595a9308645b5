using System.Linq;
using BeastBreaker.Expedition;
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
            Assert.Contains("Succeeded in generating region after 0 attempts", printed.ToString());
            Assert.Equal(61, region.allCells.Count);
            Assert.Equal(region.GetAllObjectsOfType(RegionObjectType.Settlement).Single().coords, rvc.avatarCoords);
            Assert.True(rvc.isOnSettlement);
            Assert.Same(region.GetAllObjectsOfType(RegionObjectType.Beast).Single(), rvc.beast);
            foreach (var cell in region.allCells)
            {
                bool near = region.GetDistance(cell.coords, rvc.avatarCoords) <= 1;
                Assert.Equal(near || cell.regionObject != null && cell.regionObject.alwaysVisible, cell.isVisible);
                Assert.Equal(near, cell.wasVisible);
                Assert.NotNull(rvc.view.GetViewForCell(cell));
            }
            Assert.Equal(rvc.view.CoordsToWorld(rvc.avatarCoords), rvc.party.transform.localPosition);
        }
    }
}
