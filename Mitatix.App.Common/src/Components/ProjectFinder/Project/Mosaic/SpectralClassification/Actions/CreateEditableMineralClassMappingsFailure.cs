/*
 * Message dispatched when the state lookup or the mapping build throws, tying the caught exception
 * to the project and borehole it concerned.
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
    public class CreateEditableMineralClassMappingsFailure : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "CreateEditableMineralClassMappingsFailure";

        public CreateEditableMineralClassMappingsFailure(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            // Both ids are stored as given, with no null or empty check.
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public string ProjectId { get; }

        public string BoreholeId { get; }

        /// <summary>
        /// The exception caught in Run, kept unchanged so handlers can inspect or report it.
        /// </summary>
        public Exception Exception { get; }
    }
}
