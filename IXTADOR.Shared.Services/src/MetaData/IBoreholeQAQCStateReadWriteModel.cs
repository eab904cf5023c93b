/*
 * Declares fetching QA/QC state for one borehole or as a list for a project, and marking a
 * borehole's depth point editing complete, which returns a string.
 */
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.MetaData
{
    public interface IBoreholeQAQCStateReadWriteModel
    {
        Task<BoreholeQAQCStateDto> BoreholeQAQCState(string projectId, string boreholeId);

        Task<List<BoreholeQAQCStateDto>> ProjectQAQCState(string projectId);

        Task<string> CompleteBoreholeDepthPointEditing(string projectId, string boreholeId);
    }
}
