using System;
using System.IO;
using System.Linq;
using BeastBreaker.Example;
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
            var rvc = StartRegion("forest", "Mossy Hollow").rvc;
            var region = rvc.region;
            Assert.NotNull(region);
            Assert.Equal(4, region.size);
            Assert.Equal(61, region.allCells.Count);
            var settlement = region.GetAllObjectsOfType(RegionObjectType.Settlement).Single();
            Assert.Equal(settlement.coords, rvc.avatarCoords);
            Assert.True(rvc.isOnSettlement);
            Assert.Same(region.GetAllObjectsOfType(RegionObjectType.Beast).Single(), rvc.beast);
            foreach (var cell in region.allCells)
            {
                bool near = region.GetDistance(cell.coords, rvc.avatarCoords) <= 1;
                Assert.True((near || cell.regionObject != null && cell.regionObject.alwaysVisible) == cell.isVisible, $"{cell.coords} {cell.regionObject?.type} canSee {cell.canSee} always {cell.alwaysVisible} party {rvc.avatarCoords}");
                Assert.True(near == cell.wasVisible, $"{cell.coords} {cell.regionObject?.type} party {rvc.avatarCoords}");
                Assert.NotNull(rvc.view.GetViewForCell(cell));
            }
            Assert.Equal(rvc.view.CoordsToWorld(rvc.avatarCoords), rvc.party.transform.localPosition);
        }

        [Fact]
        public void WrongCommandsAreAnsweredWithAMessage()
        {
            var input = Console.In; var output = Console.Out;
            var text = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("press nosuch\nclick 9 0 -9\nclick 1 2 3\nfly\nquit\n"));
                Console.SetOut(text);
                Assert.Equal(0, Program.Main(new[] { "forest", "Mossy Hollow" }));
            }
            finally { Console.SetIn(input); Console.SetOut(output); }
            var screen = text.ToString();
            Assert.Contains("no visible button \"nosuch\"", screen);
            Assert.Contains("(9,0,-9) is off the map (size 4)", screen);
            Assert.Contains("not a cube coordinate", screen);
            Assert.Contains("unknown command \"fly\"", screen);
            Assert.DoesNotContain("[error]", screen);
        }
    }
}
