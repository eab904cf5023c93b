/*
 * Finds boxes that were captured after a box mask was last saved on one of their sensors, and
 * keeps both timestamps so they can be shown as dates. The extension walks the box QA metadata,
 * matches each entry to a capture box by id, and compares the capture time with each sensor's box
 * mask time. BoxMaskData uses the result to set its newer-dependency flag and warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Quality;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public static class BoxDataExtensions
    {
        /// <summary>
        /// Returns an empty sequence when either input is null. Otherwise it returns a list with at
        /// most one entry per QA item. Entries with no sensors, no matching capture box, or no
        /// capture date are skipped.
        /// </summary>
        public static IEnumerable<BoxMaskAndCaptureDetials> GetNewerBoxCapturedThanBoxMasks(this IEnumerable<BoxQAQCMetaDataDto> boxMasked, List<CaptureBox> boxes)
        {
            if (boxMasked == null || boxes == null)
            {
                return Enumerable.Empty<BoxMaskAndCaptureDetials>();
            }
            List<BoxMaskAndCaptureDetials> newerBoxes = new List<BoxMaskAndCaptureDetials>();
            foreach (BoxQAQCMetaDataDto boxMask in boxMasked)
            {
                if (boxMask.sensor != null && boxMask.sensor.Any())
                {
                    CaptureBox? captureBox = boxes.FirstOrDefault(b => b.BoxId == boxMask._id);
                    if (captureBox != null)
                    {
                        if (captureBox.CaptureDate != null)
                        {
                            // Picks only the first sensor whose box mask time is set and strictly
                            // earlier than the capture. Example: capture 2000 and sensor times
                            // [null, 1500, 1000] gives 1500. Equal times do not count as newer.
                            SensorQAQCMetaData? sensorNewer = boxMask.sensor.FirstOrDefault(x => x.boxMaskQAQCModifiedDate != null && captureBox.CaptureDate.Value > x.boxMaskQAQCModifiedDate.Value);
                            if (sensorNewer != null)
                            {
                                newerBoxes.Add(new BoxMaskAndCaptureDetials {BoxId = boxMask._id, BoxMaskModifiedDate = sensorNewer.boxMaskQAQCModifiedDate,BoxCaptureDate  = captureBox.CaptureDate});
                            }
                        }
                    }
                }
            }
            return newerBoxes;
        }
    }

    /// <summary>
    /// Both dates are Unix milliseconds. The DateTimeOffset properties give converted views of them
    /// and are null when the raw value is null.
    /// </summary>
    public class BoxMaskAndCaptureDetials
    {
        public string BoxId { get; set; }
        /// <summary>
        /// Last time the box mask was saved
        /// </summary>
        public long? BoxMaskModifiedDate { get; set; }
        public long? BoxCaptureDate { get; set; }

        public DateTimeOffset? BoxMaskModifiedDateTime
        {
            get
            {
                return BoxMaskModifiedDate.HasValue ? UnixDateTimeConverter.FromUnixTimeMilliseconds(BoxMaskModifiedDate) : null;
            }
        }
        
        public DateTimeOffset? BoxCaptureDateTime
        {
            get
            {
                return BoxCaptureDate.HasValue ? UnixDateTimeConverter.FromUnixTimeMilliseconds(BoxCaptureDate) : null;
            }
        }
    }
}
