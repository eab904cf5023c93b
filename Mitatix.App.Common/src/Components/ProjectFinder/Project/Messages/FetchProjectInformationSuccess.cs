/*
 * Reports a successful project-information fetch, carrying the borehole information for one
 * project.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ClientResources;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectInformationSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectInformationSuccess";

        public FetchProjectInformationSuccess(string projectId, IEnumerable<BoreholeInformation> boreholeInformation) : base(Type)
        {
            ProjectId = projectId;
            // ToList enumerates the input once at construction, so a lazy query runs here and
            // later readers see a fixed snapshot. A null argument throws ArgumentNullException.
            BoreholeInformation = boreholeInformation.ToList();
        }

        public string ProjectId { get; }
        public IEnumerable<BoreholeInformation> BoreholeInformation { get; set; }
    }
}
