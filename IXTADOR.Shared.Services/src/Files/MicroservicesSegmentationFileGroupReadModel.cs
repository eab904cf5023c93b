/*
 * Reads segmentation file groups for a borehole from the file management service, then fetches the
 * files those groups list. Each group's SegmentationFile entries carry the url used by the later
 * calls, so callers list the groups first and then request files. A file is returned either as an
 * IFile through the file retriever, or as a raw stream read through an authenticated RemoteFile.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Parsing;

namespace IXTADOR.Shared.Services.Files
{

    public class MicroservicesSegmentationFileGroupReadModel : ISegmentationFileGroup
    {
        private readonly IMicroServiceRequestInterface _requestInterface;
        private readonly IFileRetriever _fileRetriever;
        private readonly IAuthenticationContext _authenticationContext;

        public MicroservicesSegmentationFileGroupReadModel(IMicroServiceRequestInterface requestInterface, IFileRetriever fileRetriever, IAuthenticationContext authenticationContext)
        {
            _requestInterface = requestInterface;
            _fileRetriever = fileRetriever;
            _authenticationContext = authenticationContext;
        }

        /// <summary>
        /// Builds the borehole's segments endpoint and returns the deserialised list, typed as an
        /// IEnumerable for the interface.
        /// </summary>
        private async Task<IEnumerable<SegmentationFileGroup>> SemengationFileGroupsForABorehole(string boreholeId)
        {
            var url = "filemanagement/v1/imageproduct/borehole/" + boreholeId + "/segments";

            return await _requestInterface.Request<IList<SegmentationFileGroup>>(url);
            
        }

        /// <summary>
        /// The explicit interface implementation forwards to the private async method of the same
        /// name.
        /// </summary>
        Task<IEnumerable<SegmentationFileGroup>> ISegmentationFileGroup.SemengationFileGroupsForABorehole(string boreholeId)
        {
            return SemengationFileGroupsForABorehole(boreholeId);
        }

        public async Task<IFile> SemengationFile(SegmentationFileGroup.SegmentationFile segmentationFile, double segmentationFilegroupCreationDate)
        {
            var url = segmentationFile.url;
            // The group creation date arrives as a number and is converted to a date before being
            // passed with the url to the retriever.
            return await _fileRetriever.GetFile(url, UnixDateTimeConverter.DateFromValue(segmentationFilegroupCreationDate));

        }

        public async Task<Stream> SemengationFileAsStream(SegmentationFileGroup.SegmentationFile segmentationFile, double segmentationFilegroupCreationDate) 
        {
            // Bypasses the file retriever and reads the url directly as a stream, using the
            // current authentication context and no cancellation.
            return await new RemoteFile(segmentationFile.url, _authenticationContext).ReadAsStream(CancellationToken.None);
        }
    }
}
