/*
 * Message dispatched after a project's external report collections load. It carries the project
 * id, the collections and the update time. The caller supplies the time:
 * FetchProjectExternalReportCollections passes DateTime.Now, in local time, once the response has
 * arrived.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchProjectExternalReportCollectionsSuccess: Message, IProjectSpecific
    {
        public const string Type = "FetchProjectExternalReportCollectionsSuccess";

        public FetchProjectExternalReportCollectionsSuccess(string projectId, IEnumerable<ExternalReportCollection> externalReportCollections, DateTime updateTime) 
            : base(Type) 
        {
            ProjectId = projectId;
            ExternalReportCollections = externalReportCollections;
            AtTime = updateTime;
        }

        public string ProjectId { get; }
        public IEnumerable<ExternalReportCollection> ExternalReportCollections { get; }
        public DateTime AtTime { get; }
    }
}
