/*
 * Asynchronously exports a project's statistics to CSV for the chosen columns and returns a
 * string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project;

namespace Mitatix.App.Common.Services.CsvExporters
{
    public interface IProjectStatisticsExporter
    {
        Task<string> Export(string projectId, List<Column> columns);
    }
}
