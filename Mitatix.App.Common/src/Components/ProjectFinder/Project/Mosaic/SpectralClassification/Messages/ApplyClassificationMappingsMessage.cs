/*
 * Message that carries a list of classification mappings to apply for one project and borehole.
 * The Type constant is passed to the base Message, and the two interfaces expose the ids. The
 * class has no access modifier, so it is internal to its assembly, and the list is held by
 * reference.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{

    class ApplyClassificationMappingsMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = @"ApplyClassificationMappingsMessage";

        public ApplyClassificationMappingsMessage(string projectId, string boreholeId, List<ClassificationMapping> group) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            ClassificationMappings = group;
        }


        public string ProjectId { get; }
        public string BoreholeId { get; }
        public List<ClassificationMapping> ClassificationMappings { get; }

    }
}
