/*
 * Checks the colour-range helpers directly, then the borehole range read model against a loopback
 * that answers queued requests in turn. The read model fetches the borehole's ranges and then its
 * mosaic product hierarchy, and a match depends on both product id and sensor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.ImageProduct;
using Xunit;

namespace Mitatix.Tests.SharedServices
{
    public class ColourRangeTests
    {
        /// <summary>
        /// Above 1 a value is a percentage, up to 1 a fraction; the index is truncated.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(0.5, 127)]
        [InlineData(50, 127)]
        [InlineData(1, 255)]
        [InlineData(100, 255)]
        public void APercentagePicksItsPlaceInTheRange(double percentage, int grey)
        {
            // For 50: it is above 1, so it is read as 0.5; half of 255 is 127.5, truncated to 127.
            var colour = ColourRanges.ColourClosestTo(percentage, RangeType.Greyscale);

            Assert.Equal(new[] { grey, grey, grey }, new[] { colour.R, colour.G, colour.B });
        }

        [Fact]
        public void PicksSpreadOverTheRangeAndEndAtItsLastColour()
        {
            var picks = ColourRanges.ColoursFromRange(4, ColourRanges.GreyscaleColourSpectrum).Select(c => c.R);

            // Each pick sits at the end of a quarter of the range, and the last one is 255.
            Assert.Equal(new[] { 63, 127, 191, 255 }, picks);
            Assert.Throws<ArgumentException>(() => ColourRanges.ColourClosestTo(101, RangeType.Greyscale));
            // A bare colour list with one entry is refused.
            Assert.Throws<ArgumentException>(() => ColourRanges.ColourClosestTo(0.5, new[] { SimpleColour.Red }));
            // An unknown range type falls back to the rainbow spectrum.
            Assert.Equal(ColourRanges.RainbowColourSpectrum.Last(), ColourRanges.ColourClosestTo(1, (RangeType)99));
        }

        [Theory]
        [InlineData(Sensor.Swir, "p1", "swir p1")]
        [InlineData(Sensor.Mwir, "p1", "any p1")]
        [InlineData(Sensor.Swir, "p2", null)]
        public async Task ABoreholeRangeMatchesItsProductAndSensor(Sensor sensor, string productId, string expectedTitle)
        {
            using (var service = new Loopback())
            {
                // For p1, Swir gets its own range and Mwir gets only the Both entry; p2 matches
                // nothing and gives null.
                service.Reply(200, "[{\"RangeTitle\":\"lwir p1\",\"Sensor\":\"Lwir_Owl\",\"HeatMapProductId\":\"p1\"}," +
                                   "{\"RangeTitle\":\"swir p1\",\"Sensor\":\"Swir\",\"HeatMapProductId\":\"p1\"}," +
                                   "{\"RangeTitle\":\"any p1\",\"Sensor\":\"Both\",\"HeatMapProductId\":\"p1\"}]");
                service.Reply(200, "{\"Sensors\":[{\"Name\":\"SWIR\",\"Sections\":[{\"Name\":\"Heat\",\"SubSections\":[{\"ProductId\":\"p1\"}]}]}]}");
                var client = service.Client();
                var model = new MicroservicesColourRangeReadModel(client, new MicroserviceImageProductHierarchyReadModel(client, null));

                var range = await model.GetRange("bh1", sensor, productId);

                Assert.Equal(expectedTitle, range?.RangeTitle);
                // Both requests are made in every case, even when no range matches.
                Assert.Equal(new[] { "GET /boreholemetadata/v1/colourrange/bh1", "GET /filemanagement/v1/imageproduct/borehole/bh1/mosaic" },
                    service.Requests.Select(r => r.Item1));
            }
        }
    }
}
