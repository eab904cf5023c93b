/*
 * Read-only QA/QC state of a borehole: its id, project, general states for depth points and
 * segment editing, and lists of classification and lithology states.
 */
namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    using System.Collections.Generic;

    public interface IBoreholeQAQCState
    {
        string _id { get; }

        string ProjectId { get; }

        GeneralState DepthPoints { get; }

        GeneralState DepthSegmentEditing { get; }

        List<ClassificationQAQCState> SpectralClassification { get; }

        List<LithologyQAQCState> CoreLogging { get; }
    }
}
