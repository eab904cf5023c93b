using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using IXTADOR.Shared.Services.SpatialGroups;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Actions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mitatix.Tests.SpaHost
{
    public class GraphQLTests
    {
        private const string BoxQuery = @"query ($id: String!) { box(id: $id) { id boreholeId projectId
            lock { owner expires } transform { rotation { angle } }
            sensors { name id order boxMask { image { source id } qualityAssurance { passQAQC edited } } boxImages { name }
                      coreMask { image { name } } coreImages { name id } boxMaskTemplate { origin { x y } width height } }
            projectPermissions { canEditBoxMask canEditCoreMask canEditQAQCBoxMask canEditQAQCCoreMask } } }";

        private static void AddSwirProducts(SpaHostSite site)
        {
            site.Hierarchy.BoxMasks = new BoxMaskProductHierarchy
            {
                Sensors = new[] { new BoxMaskSensor { Name = "SWIR", Background = SpaHostSite.Product(2, 1, "tray"), Foreground = SpaHostSite.Product(2, 2, "box mask") } }
            };
            site.Hierarchy.CoreMasks = new CoreMaskProductHierarchy
            {
                Sensors = new List<CoreMaskSensor>
                {
                    new CoreMaskSensor { Name = "SWIR", Foreground = SpaHostSite.Product(2, 4, "core mask"), Background = new[] { SpaHostSite.Product(2, 3, "cores") } },
                    new CoreMaskSensor { Name = "PXS", Foreground = SpaHostSite.Product(1, 4, "core mask"), Background = new[] { SpaHostSite.Product(1, 3, "cores") } },
                }
            };
        }

        [Fact]
        public async Task BoxQuery_AnswersIdsLockTransformSensorsAndPermissions()
        {
            using (var site = new SpaHostSite())
            {
                site.Locks.Lock.LockedBy = "someone@else";
                site.Locks.Lock.LockExpireTime = new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero);
                AddSwirProducts(site);

                var answer = await site.GraphQL(BoxQuery, new { id = SpaHostSite.BoxId });

                Assert.Equal(HttpStatusCode.OK, answer.Item1);
                var box = answer.Item2["data"]["box"];
                Assert.Equal("SpaBox1 SpaHole1 SpaProject1", $"{box["id"]} {box["boreholeId"]} {box["projectId"]}");
                Assert.Equal("someone@else", (string)box["lock"]["owner"]);
                Assert.Equal("2030-01-02T03:04:05Z", (string)box["lock"]["expires"]);
                Assert.Equal(90.0, (double)box["transform"]["rotation"]["angle"]);
                // Sorted by sensor: PXS (1) has only a core mask, SWIR (2) both.
                var sensors = (JArray)box["sensors"];
                Assert.Equal(new[] { "PXS", "SWIR" }, sensors.Select(s => (string)s["name"]));
                Assert.Equal(JTokenType.Null, sensors[0]["boxMask"].Type);
                var swir = sensors[1];
                Assert.Equal(2, (int)swir["id"]);
                Assert.Equal("filemanagement/v1/imageproduct/box/SpaBox1/sensor/2/product/2", (string)swir["boxMask"]["image"]["source"]);
                Assert.Equal(2, (int)swir["boxMask"]["image"]["id"]);
                Assert.False((bool)swir["boxMask"]["qualityAssurance"]["edited"]);
                Assert.Equal("tray", (string)swir["boxImages"][0]["name"]);
                Assert.Equal("core mask", (string)swir["coreMask"]["image"]["name"]);
                Assert.Equal(3, (int)swir["coreImages"][0]["id"]);
                var permissions = box["projectPermissions"];
                Assert.Equal(new[] { true, false, false, true },
                    new[] { "canEditBoxMask", "canEditCoreMask", "canEditQAQCBoxMask", "canEditQAQCCoreMask" }.Select(p => (bool)permissions[p]));
            }
        }

        [Fact]
        public async Task BoxQuery_UnknownBox_GetsTheDefaultRotationAndNoPermissions()
        {
            using (var site = new SpaHostSite())
            {
                var answer = await site.GraphQL(BoxQuery, new { id = "NOBOX" });

                var box = answer.Item2["data"]["box"];
                Assert.Equal(JTokenType.Null, box["boreholeId"].Type);
                Assert.Equal(-90.0, (double)box["transform"]["rotation"]["angle"]);
                Assert.False((bool)box["projectPermissions"]["canEditBoxMask"]);
            }
        }

        [Fact]
        public async Task SaveTemplateMutation_TemplateComesBackOnTheBoxMaskSensor()
        {
            using (var site = new SpaHostSite())
            {
                AddSwirProducts(site);

                var saved = await site.GraphQL(@"mutation ($t: saveTemplate!) { saveTemplate(boxMask: $t, sensorId: 2, boxId: ""SpaBox1"", boreholeId: ""SpaHole1"", projectId: ""SpaProject1"") { success status } }",
                    new { t = new { origin = new { x = 1.5, y = 2 }, width = 30, height = 40 } });
                var answer = await site.GraphQL(BoxQuery, new { id = SpaHostSite.BoxId });

                Assert.Equal(HttpStatusCode.OK, saved.Item1);
                Assert.True((bool)saved.Item2["data"]["saveTemplate"]["success"]);
                var template = answer.Item2["data"]["box"]["sensors"][1]["boxMaskTemplate"];
                Assert.Equal("1.5 2 30 40", $"{template["origin"]["x"]} {template["origin"]["y"]} {template["width"]} {template["height"]}");
            }
        }

        [Fact]
        public async Task InvalidRequest_GivesTheErrorAnswerWith400()
        {
            using (var site = new SpaHostSite())
            {
                // box requires its id.
                var answer = await site.GraphQL("{ box { id } }");

                Assert.Equal(HttpStatusCode.BadRequest, answer.Item1);
                Assert.Contains("id", (string)answer.Item2["errors"][0]["message"]);
            }
        }

        /// <summary>
        /// The masking lock is released when the override completes or rejects core masking, passes
        /// it alone, or passes the box mask; the product override and the store's QAQC state get
        /// the override in every case.
        /// </summary>
        [Theory]
        [InlineData("coreMask: { qualityAssurance: { complete: true } }", 1)]
        [InlineData("coreMask: { qualityAssurance: { reject: true, rejectReason: \"blurred\" } }", 1)]
        [InlineData("coreMask: { qualityAssurance: { passQAQC: true } }", 1)]
        [InlineData("coreMask: { qualityAssurance: { complete: true, passQAQC: true } }", 0)]
        [InlineData("boxMask: { qualityAssurance: { passQAQC: true } }", 1)]
        [InlineData("boxMask: { qualityAssurance: { passQAQC: false } }", 0)]
        public async Task OverrideBoxMutation_ReleasesTheLockOnlyWhenMaskingIsDone(string input, int releases)
        {
            using (var site = new SpaHostSite())
            {
                var answer = await site.GraphQL($"mutation {{ overrideBox(override: {{ {input} }}, boxId: \"SpaBox1\", sensorId: 2, productId: 4) {{ success status }} }}");

                Assert.Equal(HttpStatusCode.OK, answer.Item1);
                Assert.True((bool)answer.Item2["data"]["overrideBox"]["success"], answer.Item2.ToString());
                Assert.True(site.Overrides.Overrides.TryDequeue(out var call));
                Assert.Equal(Tuple.Create("SpaBox1", Sensor.Swir, 4), Tuple.Create(call.Item1, call.Item2, call.Item3));
                Assert.Equal(releases, site.Locks.Lock.Releases);
                Assert.Single(site.Store.Dispatched.OfType<UpdateQualityAssurance>());
            }
        }

        /// <summary>A mask without its quality assurance, or a template without its origin, is refused before it reaches a resolver.</summary>
        [Theory]
        [InlineData("overrideBox(override: { coreMask: { } }, boxId: \"SpaBox1\", sensorId: 2, productId: 4)", "qualityAssurance")]
        [InlineData("saveTemplate(boxMask: { width: 30, height: 40 }, sensorId: 2, boxId: \"SpaBox1\", boreholeId: \"SpaHole1\", projectId: \"SpaProject1\")", "origin")]
        public async Task Mutation_WithoutARequiredInputPart_GivesTheErrorAnswerWith400(string mutation, string missing)
        {
            using (var site = new SpaHostSite())
            {
                AddSwirProducts(site);

                var answer = await site.GraphQL("mutation { " + mutation + " { success } }");
                var box = await site.GraphQL(BoxQuery, new { id = SpaHostSite.BoxId });

                Assert.Equal(HttpStatusCode.BadRequest, answer.Item1);
                Assert.Contains(missing, (string)answer.Item2["errors"][0]["message"]);
                Assert.Empty(site.Overrides.Overrides);
                Assert.Equal(JTokenType.Null, box.Item2["data"]["box"]["sensors"][1]["boxMaskTemplate"].Type);
            }
        }

        [Fact]
        public async Task LogEventMutation_LogsTheEventWithTheBoxItsBoreholeAndProject()
        {
            using (var site = new SpaHostSite())
            {
                var answer = await site.GraphQL(@"mutation { logEvent(boxId: ""SpaBox1"", telemetricEvent: { name: ""Mask Saved"", properties: [{ key: ""Zoom"", value: ""2.5"" }, { key: ""Tool"", value: ""brush"" }] }) { success status } }");

                Assert.True((bool)answer.Item2["data"]["logEvent"]["success"]);
                Assert.True(site.Telemetry.Events.TryDequeue(out var logged));
                Assert.Equal("Mask Saved", logged.Item1);
                Assert.Equal(new Dictionary<string, IComparable>
                {
                    ["Zoom"] = 2.5, ["Tool"] = "brush", ["Project"] = "Project One", ["Borehole"] = "Hole One", ["Box"] = "Box One", ["Core Length"] = 2.5
                }, logged.Item2);
            }
        }

        [Theory]
        [InlineData("Mouse Move", "SpaBox1", 204)]
        [InlineData("Mask Saved", "NOBOX", 404)]
        public async Task LogEventMutation_MouseEventsAndUnknownBoxesAreNotLogged(string name, string boxId, int status)
        {
            using (var site = new SpaHostSite())
            {
                var answer = await site.GraphQL($"mutation {{ logEvent(boxId: \"{boxId}\", telemetricEvent: {{ name: \"{name}\" }}) {{ status }} }}");

                Assert.Equal(status, (int)answer.Item2["data"]["logEvent"]["status"]);
                Assert.Empty(site.Telemetry.Events);
            }
        }

        /// <summary>
        /// Stored groups come in their Order after a base group of the box's sensors that none
        /// lists, each sensor in the first group only; with none stored, the built-in groups split
        /// off the photo sensors.
        /// </summary>
        [Theory]
        [InlineData(true, "base-group:10|group-0:2|group-1:1")]
        [InlineData(false, "fallback-group-all-sensors:1,2|fallback-group-photo:10")]
        public async Task SensorGroupsQuery_GroupsEachSensorOfTheBoxOnce(bool stored, string expected)
        {
            using (var site = new SpaHostSite())
            {
                site.Hierarchy.CoreMasks = new CoreMaskProductHierarchy
                {
                    Sensors = new[] { "PXS", "SWIR", "RGB" }.Select(name => new CoreMaskSensor { Name = name }).ToList()
                };
                site.Groups.Groups = !stored ? null : new List<SpatialGroupDto>
                {
                    new SpatialGroupDto { Name = "All", Order = 2, Sensors = new List<Sensor> { Sensor.Swir, Sensor.Pxs } },
                    new SpatialGroupDto { Name = "Short wave", Order = 1, Sensors = new List<Sensor> { Sensor.Swir, Sensor.Mwir, Sensor.Swir } },
                };

                var answer = await site.GraphQL(@"{ sensorGroups(boxId: ""SpaBox1"") { id sensorIds } }");

                var groups = (JArray)answer.Item2["data"]["sensorGroups"];
                Assert.Equal(expected, string.Join("|", groups.Select(g => $"{g["id"]}:{string.Join(",", g["sensorIds"])}")));
            }
        }

        [Fact]
        public async Task CommandsQuery_ListsTheCommandsWithTheirPaths()
        {
            using (var site = new SpaHostSite())
            {
                var answer = await site.GraphQL("{ commands { name path } }");

                Assert.Equal("GoBack command/GoBack", $"{answer.Item2["data"]["commands"][0]["name"]} {answer.Item2["data"]["commands"][0]["path"]}");
            }
        }
    }
}
