/*
 * Message dispatched when the build finishes. It carries the dictionary of editable mineral class
 * mappings, keyed by sensor and classification group, for one project and borehole.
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
    public class CreateEditableMineralClassMappingsSuccess : Message, IBoreholeSpecific, IProjectSpecific
    {
        public const string Type = "CreateEditableMineralClassMappingsSuccess";

        public string ProjectId { get; }

        public string BoreholeId { get; }

        /// <summary>
        /// The setter is internal, so code in this assembly can replace the result after the
        /// message is created. The ids stay fixed from construction.
        /// </summary>
        public SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>
            EditableMineralClassMappings { get; internal set; }

        public CreateEditableMineralClassMappingsSuccess(string projectId, string boreholeId,
            SafeDictionary<SpectralClassificationFilter, MvxObservableCollection<EditableMineralClassMappingDisplay>>
                editableMineralClassMappings)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // The reference is stored as passed, so this message and Run's caller share the same
            // dictionary and collections.
            EditableMineralClassMappings = editableMineralClassMappings;
        }
    }
}
