using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mitatix.Tests.SharedServices
{
    public class SaveFormatTests
    {
        /// <summary>
        /// The save formats spell their members in camel case; a segment edit and a new mineral
        /// group are sent with the program's values under those names.
        /// </summary>
        [Fact]
        public async Task SavesSendTheirValuesUnderTheServicesCamelCaseNames()
        {
            using (var service = new Loopback())
            {
                service.Reply(200, "{}");
                service.Reply(200, "{}");

                await new MicroServiceSegmentWriteModel(service.Client()).UpdateSegmentsForBox("x1",
                    new[] { new Segment { _id = "s1", BoxId = "x1", StartDepth = 1.5, EndDepth = 2.25, IsExcluded = true } });
                await new MicrosserviceMineralGroupLookupWriteModel(service.Client()).AddMineralGroup("P1",
                    new MineralGroup { Title = "Quartz", ShortCode = "Qz", Description = "silica", R = 1, G = 2, B = 3 });

                var bodies = service.Requests.Select(r => JObject.Parse(r.Item3)).ToArray();
                Assert.Equal(("x1", 1.5, 2.25, true),
                    ((string)bodies[0]["boxId"], (double)bodies[0]["startDepth"], (double)bodies[0]["endDepth"], (bool)bodies[0]["isExcluded"]));
                Assert.Equal(("Quartz", "Qz", "silica", 3),
                    ((string)bodies[1]["title"], (string)bodies[1]["shortCode"], (string)bodies[1]["description"], (int)bodies[1]["b"]));
            }
        }

        /// <summary>A borehole's QA/QC state read without a depth section or a history entry's user goes back to the service's form without them.</summary>
        [Fact]
        public async Task AQaqcStateReadWithMissingSectionsMapsBackWithoutThem()
        {
            using (var service = new Loopback())
            {
                service.Reply(200, "{\"_id\":\"q1\",\"projectId\":\"p1\",\"depthsegmentediting\":{\"history\":[{\"dateModified\":5}]}}");
                var state = (await new MicroServiceBoreholeQAQCStateReadWriteModel(service.Client()).BoreholeQAQCState("p1", "b1")).ToModel();

                var dto = state.ToDto();

                Assert.Equal(("q1", "p1", null, 5, null), (dto._id, dto.projectId, dto.depthPoints, dto.depthsegmentediting.history.Single().dateModified, dto.depthsegmentediting.history.Single().user));
            }
        }
    }
}
