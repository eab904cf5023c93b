/*
 * Message dispatched once the lock updates have finished and the generation request has returned.
 * It carries the project id and the list of borehole ids that the classification product model
 * reported as generating.
 */
using System;
using System.Collections.Generic;
using Mitatix.App.Common;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class StartProjectMineralProductGenerationSuccess : Message
        , IProjectSpecific
    {
        public new const string Type = nameof(StartProjectMineralProductGenerationSuccess);

        /// <summary>
        /// The list is stored as given, with no copy and no null check.
        /// </summary>
        public List<string> GeneratingBoreholes { get; }

        public StartProjectMineralProductGenerationSuccess(
            string projectId,
            List<string> generatingBoreholes) : base(Type)
        {
            this.ProjectId = projectId;
            this.GeneratingBoreholes = generatingBoreholes;
        }

        public string ProjectId { get; }
    }
}
