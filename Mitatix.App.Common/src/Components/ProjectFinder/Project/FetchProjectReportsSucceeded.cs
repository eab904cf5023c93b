/*
 * Message dispatched when a project's reports load. It carries the project id, the read model's
 * string-keyed dictionary of ProjectReportProducts and the load time. The dictionary is stored by
 * reference, so later changes the sender makes to it show through here.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchProjectReportsSucceeded : Message, IProjectSpecific
    {
        public const string Type = nameof(FetchProjectReportsSucceeded);

        public FetchProjectReportsSucceeded(string projectId, Dictionary<string, ProjectReportProducts> fileTypes, DateTime now) 
            : base(Type) 
        {
            FileTypes = fileTypes;
            ProjectId = projectId;
            AtTime = now;
        }

        public string ProjectId { get; }
        public DateTime AtTime { get; }
        public Dictionary<string, ProjectReportProducts> FileTypes { get; }
    }
}
