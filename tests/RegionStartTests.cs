using System;
using System.IO;
using System.Linq;
using BeastBreaker.Example;
using BeastBreaker.Expedition;
using Xunit;

namespace BeastBreaker.Tests
{
    public class RegionStartTests : SceneTest
    {
        static string Capture(string input, Action run)
        {
            var (oldIn, oldOut, text) = (Console.In, Console.Out, new StringWriter());
            try { Console.SetIn(new StringReader(input)); Console.SetOut(text); run(); }
            finally { Console.SetIn(oldIn); Console.SetOut(oldOut); }
            return text.ToString();
        }

        [Fact]
        public void OnReceivedDataGeneratesTheRegionWithThePartyOnTheSettlement()
        {
            var log = Capture("", () => StartRegion("forest", "Mossy Hollow"));
            var rvc = scene.rvc;
            var region = rvc.region;
            Assert.Contains("Succeeded in generating region after 0 attempts", log);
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

        [Fact]
        public void WrongCommandsAreAnsweredWithAMessage()
        {
            int exit = -1;
            var screen = Capture("press nosuch\nclick 9 0 -9\nclick 1 2 3\nfly\nquit\n", () => exit = Program.Main(new[] { "forest", "Mossy Hollow" }));
            Assert.Equal(0, exit);
            Assert.Contains("no visible button \"nosuch\"", screen);
            Assert.Contains("(9,0,-9) is off the map (size 4)", screen);
            Assert.Contains("not a cube coordinate", screen);
            Assert.Contains("unknown command \"fly\"", screen);
            Assert.DoesNotContain("[error]", screen);
        }
    }
}
