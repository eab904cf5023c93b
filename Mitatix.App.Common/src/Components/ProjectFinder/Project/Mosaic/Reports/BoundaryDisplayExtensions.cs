/*
 * Converts boundaries into LithologyLog transfer objects, one per boundary and in input order,
 * copying the depths and title and turning the colour into an int.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public static class BoundaryDisplayExtensions
    {
        public static List<LithologyLog> ToLithologyLog(this IEnumerable<BoundaryDisplay> boundaries)
        {
            // An empty input yields an empty list rather than null.
            var lithologyLog = new List<LithologyLog>();

            foreach (var boundary in boundaries)
                lithologyLog.Add(boundary.ToLithologyLog());

            return lithologyLog;
        }

        public static LithologyLog ToLithologyLog(this BoundaryDisplay boundary) => new LithologyLog
        {
            BaseColour = boundary.BackgroundColour.AsInt(),
            From = boundary.From,
            To = boundary.To,
            Title = boundary.Title
        };
    }
}
