/*
 * Asynchronously exports telemetries to CSV for the given columns and returns a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project;

namespace Mitatix.App.Common.Services.CsvExporters
{
    public interface ITelemetriesExporter
    {
        Task<string> Export(List<Column> columns);
    }
}
