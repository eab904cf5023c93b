/*
 * Message dispatched at the start of each mapping build, before the project is looked up. It names
 * the project and borehole that the later Success or Failure message will refer to.
 */
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class CreateEditableMineralClassMappingsStarted : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "CreateEditableMineralClassMappingsStarted";

        /// <summary>
        /// Carries only the identifiers, because neither the permission nor any mappings are known
        /// yet at this point.
        /// </summary>
        public CreateEditableMineralClassMappingsStarted(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
        public string ProjectId { get; }

        public string BoreholeId { get; }
    }
}
