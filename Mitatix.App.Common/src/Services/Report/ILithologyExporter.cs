/*
 * Asynchronous lithology export for one project and a sequence of core log infos. The returned
 * Task carries no result value, so callers get nothing back but completion.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Lithology;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace Mitatix.App.Common.Services.Report
{
    public interface ILithologyExporter
    {
        /// <summary>
        /// Exports the lithology to the format.
        /// </summary>
        Task Export(string projectId, IEnumerable<CoreLogInfo> coreLogInfos);
    }
}
