using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Quality;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General
{
    public static class CaptureDatesExtensions
    {
        /// <summary>
        /// This method accepts a list of BoxQAQCMetaDataDto to extracts the Oldest & Latest QA captures dates from box masks.
        /// </summary>
        /// <param name="boxQAQCMetaData"></param>
        /// <returns><see cref="CaptureDates"/></returns>
        public static CaptureDates GetBoxMaskQAQCDates(this IEnumerable<BoxQAQCMetaDataDto> boxQAQCMetaData)
        {
            // Null or empty input gives null rather than an empty CaptureDates, so callers must
            // check for null.
            if (boxQAQCMetaData is null || !boxQAQCMetaData.Any())
            {
                return null;
            }

            // Sensors and boxes that are null are skipped, and only positive Unix millisecond
            // stamps count, so an unset or zero date never becomes the oldest value.
            var boxMaskTimes = boxQAQCMetaData
                .SelectMany(box => box.sensor ?? Enumerable.Empty<SensorQAQCMetaData>())
                .Where(s => s?.boxMaskQAQCModifiedDate.GetValueOrDefault() > 0)
                .Select(s => s.boxMaskQAQCModifiedDate.Value)
                .ToList();

            // When every sensor lacks a box mask date, the result is null, the same as for empty
            // input.
            if (!boxMaskTimes.Any())
            {
                return null;
            }

            // Min and Max run over the same list, so with a single stamp Oldest and Latest are
            // equal.
            return new CaptureDates
            {
                Oldest = UnixDateTimeConverter.FromUnixTimeMilliseconds(boxMaskTimes.Min()),
                Latest = UnixDateTimeConverter.FromUnixTimeMilliseconds(boxMaskTimes.Max())
            };
        }

        /// <summary>
        /// This method accepts a list of BoxQAQCMetaDataDto to extracts the Oldest & Latest QA captures dates from core masks.
        /// </summary>
        /// <param name="boxQAQCMetaData"></param>
        /// <returns><see cref="CaptureDates"/></returns>
        public static CaptureDates GetCoreMaskQAQCDates(this IEnumerable<BoxQAQCMetaDataDto> boxQAQCMetaData)
        {
            if (boxQAQCMetaData is null || !boxQAQCMetaData.Any())
            {
                return null;
            }

            // This is the core mask version of the box mask query above: null sensors and stamps
            // of zero or less are dropped.
            var coreMaskTimes = boxQAQCMetaData
                .SelectMany(box => box.sensor ?? Enumerable.Empty<SensorQAQCMetaData>())
                .Where(s => s?.coreMaskQAQCModifiedDate.GetValueOrDefault() > 0)
                .Select(s => s.coreMaskQAQCModifiedDate.Value)
                .ToList();

            // A null result means no sensor had a usable core mask date.
            if (!coreMaskTimes.Any())
            {
                return null;
            }

            return new CaptureDates
            {
                Oldest = UnixDateTimeConverter.FromUnixTimeMilliseconds(coreMaskTimes.Min()),
                Latest = UnixDateTimeConverter.FromUnixTimeMilliseconds(coreMaskTimes.Max())
            };
        }

        /// <summary>
        /// Retrieves boxes that have newer box masks than core masks.
        /// </summary>
        /// <param name="boxQAQCMetaData"></param>
        /// <returns>IEnumerable<BoxQAQCMetaDataDto>.</returns>
        public static IEnumerable<BoxQAQCMetaDataDto> GetNewerBoxMasksThanCoreMasks(this IEnumerable<BoxQAQCMetaDataDto> boxQAQCMetaData)
        {
            if (boxQAQCMetaData is null)
                return Enumerable.Empty<BoxQAQCMetaDataDto>();

            // A box is returned when any one of its sensors has a box mask newer than its
            // completed core mask. ToList evaluates the query once, here.
            return boxQAQCMetaData.Where(box =>
                box.sensor != null &&
                box.sensor.Any(s => IsBoxMaskNewerThanCoreMask(s))).ToList();
        }

        /// <summary>
        /// Retrieve if Core Mask has been marked complete and Box Mask has been updated since marked complete
        /// </summary>
        /// <param name="s"></param>
        /// <returns>True or False</returns>
        public static bool IsBoxMaskNewerThanCoreMask(this SensorQAQCMetaData s)
        {
            // All three values must be present. A core mask that is not completed, or a missing
            // date, gives false rather than a comparison against a default value.
            if (s.coreMaskCompleted.GetValueOrDefault() &&
                        s.boxMaskQAQCModifiedDate.HasValue &&
                        s.coreMaskCompletedModifiedDate.HasValue)
                return s.boxMaskQAQCModifiedDate.Value > s.coreMaskCompletedModifiedDate.Value;

            return false;
        }
    }
}
