/*
 * Holds one availability record for an image product section of a project borehole and sensor, and
 * summarises a set of records into capture dates. Setting SensorName also tries to parse it into
 * the Sensor that SensorTitle reads. The extension method reduces the records' DateModified values
 * to the oldest and latest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Parsing;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Files
{
    public class ProjectImageProductSectionAvailabilityDto : ISensorTitle
    {
        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        private string _sensorName;

        public string SensorName
        {
            get
            {
                return _sensorName;
            }
            set
            {
                _sensorName = value;

                Sensor sensor;                       
                // Sensor changes only when parsing succeeds, so an unparseable name leaves the
                // previous Sensor in place.
                if (_sensorName.TryParseSensor(out sensor))
                {
                    Sensor = sensor;
                }
            }
        }

        public string SectionName { get; set; }

        public List<int> ProductIds { get; set; }

        public ProjectImageProductSectionAvailabilityDto()
        {
            ProductIds = new List<int>();
        }

        public Sensor Sensor { get; private set; }

        public string SensorTitle => Sensor.GetName();

        /// <summary>
        /// Parsed by UnixDateTimeConverter; when absent it stays null, and GetCaptureDates skips
        /// the record.
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTimeOffset? DateModified { get; set; }
    }

    public static class ProjectImageProductSectionAvailabilityDtoExtensions
    {
        public static CaptureDates GetCaptureDates(this IEnumerable<ProjectImageProductSectionAvailabilityDto> items)
        {
            // Returns null rather than an empty range both for no items and for items that all
            // lack a date. Example: records dated day 2, day 9 and undated give Oldest day 2 and
            // Latest day 9.
            if (items == null || !items.Any())
            {
                return null;
            }

            var itemsWithDatesOnly = items.Where(x => x.DateModified.HasValue);

            if (!itemsWithDatesOnly.Any())
            {
                return null;
            }

            var oldest = itemsWithDatesOnly.Min(x => x.DateModified);
            var latest = itemsWithDatesOnly.Max(x => x.DateModified);

            return new CaptureDates
            {
                Oldest = oldest,
                Latest = latest
            };
        }
    }
}
