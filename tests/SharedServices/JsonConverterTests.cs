/*
 * Checks the JSON converters and the custom date and number handling of the shared data types
 * through JsonConvert. A nested subclass of the polymorphic converter supplies the colour tags, so
 * tag handling is tried both reading and writing. The other tests read or write single values and
 * compare the results.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mitatix.Tests.SharedServices
{
    public class JsonConverterTests
    {
        /// <summary>The colour tags the program's own converter knows (it lives in Mitatix.App.Common).</summary>
        private class ColourConverter : PolymorphicJsonObjectConverter<IPolymorphicColour>
        {
            /// <summary>
            /// Maps a tag to a fresh instance of its class; any other tag gives null, which leaves
            /// the property null.
            /// </summary>
            protected override IPolymorphicColour Create(string objectType) =>
                objectType == "Mineral" ? new Mineral() : objectType == "HaveColour" ? (IPolymorphicColour)new HaveColour() : null;
        }

        /// <summary>
        /// The tag's key may be spelled in lower case, and an unheard tag yields no object rather
        /// than an error.
        /// </summary>
        [Theory]
        [InlineData("{\"ObjectType\":\"Mineral\",\"Title\":\"Quartz\",\"R\":1,\"G\":2,\"B\":3}", typeof(Mineral))]
        [InlineData("{\"objectType\":\"HaveColour\",\"R\":1,\"G\":2,\"B\":3}", typeof(HaveColour))]
        [InlineData("{\"ObjectType\":\"Unheard\",\"R\":1}", null)]
        public void ACustomColourIsReadAsTheClassItsTagNames(string colour, Type expected)
        {
            var item = JsonConvert.DeserializeObject<CategorizationItem>("{\"CustomColour\":" + colour + "}", new ColourConverter());

            // With no object, the null-conditional call gives a null type, which matches the null
            // case.
            Assert.Equal(expected, item.CustomColour?.GetType());
            if (expected != null)
                Assert.Equal(new[] { 1, 2, 3 }, new[] { item.CustomColour.R, item.CustomColour.G, item.CustomColour.B });
        }

        [Fact]
        public void AWrittenColourCarriesItsClassNameAndReadsBack()
        {
            // The written tag must come from the class, so the "stale" value set here must not
            // appear.
            var json = JsonConvert.SerializeObject(new List<IPolymorphicColour> { new Mineral { Title = "Quartz", R = 9, ObjectType = "stale" } }, new ColourConverter());

            Assert.Equal("Mineral", (string)JArray.Parse(json)[0]["ObjectType"]);
            var back = JsonConvert.DeserializeObject<List<IPolymorphicColour>>(json, new ColourConverter());
            // Reading back with the same converter restores the Mineral and its title.
            Assert.Equal("Quartz", Assert.IsType<Mineral>(back[0]).Title);
        }

        /// <summary>
        /// Names match regardless of case, descriptions such as "LWIR-OWL" are accepted too, and a
        /// number reads as the enum value.
        /// </summary>
        [Theory]
        [InlineData("\"SWIR\"", Sensor.Swir)]
        [InlineData("\"swir\"", Sensor.Swir)]
        [InlineData("\"LWIR-OWL\"", Sensor.Lwir_Owl)]
        [InlineData("\"Laboratory Pro\"", Sensor.LaboratoryPro)]
        [InlineData("16", Sensor.UltraViolet)]
        public void SensorsAreReadByNameDescriptionOrNumber(string json, Sensor expected)
        {
            Assert.Equal(expected, JsonConvert.DeserializeObject<Sensor>(json, new SensorJsonConverter()));
        }

        [Theory]
        [InlineData("\"\"")]
        [InlineData("\"Sonar\"")]
        public void AnUnknownSensorIsRefused(string json)
        {
            // Empty and unknown names throw rather than falling back to a default.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Sensor>(json, new SensorJsonConverter()));
        }

        [Fact]
        public void SensorNamesFromTheServiceFallBackToPhoto()
        {
            // Sensor names come from the service's text: "VN-SWIR" matches a sensor, and "Camera
            // 9" matches none.
            var hierarchy = JsonConvert.DeserializeObject<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ProjectImageProductHierarchy>(
                "{\"Sensors\":[{\"Name\":\"VN-SWIR\",\"Sections\":[{\"Name\":\"Mosaic\",\"SubSections\":[{}]}]}," +
                "{\"Name\":\"Camera 9\",\"Sections\":[{\"Name\":\"Core\",\"SubSections\":[{}]}]}]}");
            // Copies each sensor and section down onto its subsections; a sensor name that matches
            // nothing becomes Photo.
            hierarchy.AddDataToSubSections();

            Assert.Equal(Sensor.Vn_Swir, hierarchy.Sensors[0].Sections[0].SubSections[0].Sensor);
            Assert.Equal(Sensor.Photo, hierarchy.Sensors[1].Sections[0].SubSections[0].Sensor);
            Assert.Equal("Core", hierarchy.Sensors[1].Sections[0].SubSections[0].SectionName);
        }

        [Theory]
        [InlineData(2, 3.14159265, "3.14")]
        [InlineData(4, 3.14159265, "3.1416")]
        public void RoundedDoublesAreWrittenToTheirPrecision(int precision, double value, string expected)
        {
            // Values are written rounded to the given number of decimals; for example, 3.14159265
            // becomes 3.1416 at four.
            Assert.Equal(expected, JsonConvert.SerializeObject(value, new RoundingJsonConverter(precision)));
        }

        [Theory]
        [InlineData("\"2.5\"", 2.5)]
        [InlineData("\"not a number\"", null)]
        [InlineData("null", null)]
        [InlineData("2.5", null)]
        public void IntervalsSentAsStringsAreRead(string interval, double? expected)
        {
            // Only the string form is parsed: text that is not a number, null, and a bare JSON
            // number all give null.
            Assert.Equal(expected, JsonConvert.DeserializeObject<ReportInterval>("{\"Interval\":" + interval + "}").Interval);
        }

        [Theory]
        [InlineData("1700000000")]
        [InlineData("1700000000000")]
        [InlineData("\"1700000000\"")]
        public void UnixDatesAreReadInSecondsOrMilliseconds(string value)
        {
            // 1700000000 as seconds and 1700000000000 as milliseconds give the same instant, and
            // so does the quoted form.
            var project = JsonConvert.DeserializeObject<Project>("{\"CreationDate\":" + value + "}");

            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), project.CreationDate);
            var borehole = new Borehole { ImportDate = project.CreationDate };
            // Dates are written back in whole seconds.
            Assert.Contains("\"ImportDate\":1700000000", JsonConvert.SerializeObject(borehole));
        }

        [Theory]
        [InlineData("0")]
        [InlineData("null")]
        public void AZeroOrMissingUnixDateIsNoDate(string value)
        {
            // A zero timestamp reads as no date, the same as null.
            Assert.Null(JsonConvert.DeserializeObject<Borehole>("{\"ImportDate\":" + value + "}").ImportDate);
        }
    }
}
