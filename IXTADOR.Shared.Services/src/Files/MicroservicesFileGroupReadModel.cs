/*
 * Reads file groups, product aggregates and file data from a file-management microservice over
 * relative routes. Query methods build a route from a box or borehole id and an optional
 * caller-supplied filter, then pass it to the injected request interface, which returns typed
 * lists. GetFile instead builds a data route from a file key and hands it, with the key's
 * modification time, to the injected file retriever.
 */
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Files
{
    public class MicroservicesFileGroupReadModel : IFileGroupReadModel, IFileGroupFileRetriever
    {
        private readonly IMicroServiceRequestInterface _requestInterface;        
        private readonly IFileRetriever _fileRetriever;

        public MicroservicesFileGroupReadModel(IMicroServiceRequestInterface requestInterface, IFileRetriever fileRetriever)
        {
            _requestInterface = requestInterface;            
            _fileRetriever = fileRetriever;
        }

        /// <summary>
        /// Returns the private helper's task directly, so it matches the filtered overload's route
        /// without the extra query part.
        /// </summary>
        public Task<IEnumerable<FileGroup>> FileGroupsForBox(String boxId)
        {
            return GetFileGroupsForBox(boxId);
        }

        private async Task<IEnumerable<FileGroup>> GetFileGroupsForBox(String boxId)
        {
            String filter = $"filemanagement/v1/filegroup?boxId={boxId}";
            var fileGroups = await _requestInterface.Request<IList<FileGroup>>(filter);
            return fileGroups;
        }

        public async Task<IEnumerable<FileGroup>> FileGroupsForBox(String boxId, String filter)
        {
            // The filter is appended after '&' as further query text: boxId "B1" and filter "x=1"
            // give filegroup?boxId=B1&x=1.
            var filter2 = $"filemanagement/v1/filegroup?boxId={boxId}&{filter}";
            var fileGroups = await _requestInterface.Request<IList<FileGroup>>(filter2);
            return fileGroups;
        }

        public async Task<IEnumerable<FileGroup>> FileGroupsForBorehole(String boreholeId, String filter)
        {
            // Wraps the caller's filter and the borehole match in and(...): filter
            // "eq(sensorId,3)" with boreholeId "H7" gives
            // $filter=and(eq(sensorId,3),eq(boreholeId,H7)).
            var filter2 = $"filemanagement/v1/filegroup?$filter=and({filter},eq(boreholeId,{boreholeId}))";
            var fileGroups = await _requestInterface.Request<IList<FileGroup>>(filter2);
            return fileGroups;
        }

        public async Task<IEnumerable<FileGroup>> FileGroupsForBorehole(String boreholeId)
        {
            var filter = $"filemanagement/v1/filegroup?$filter=eq(boreholeId,{boreholeId})";
            var fileGroups = await _requestInterface.Request<IList<FileGroup>>(filter);
            return fileGroups;
        }

        public async Task<IEnumerable<ProductAggregation>> ProductAggregationForBorehole(String boreholeId)
        {
            var filter = $"filemanagement/v1/borehole/{boreholeId}/productaggregate";
            var fileGroups = await _requestInterface.Request<IList<ProductAggregation>>(filter);
            return fileGroups;
        }

        /// <summary>
        /// Route to a file's data: group "G1" and file "F2" give
        /// filemanagement/v1/filegroup/G1/file/F2/data.
        /// </summary>
        private String FilePath(String fileGroupId, String fileId)
        {
            return $"filemanagement/v1/filegroup/{fileGroupId}/file/{fileId}/data";
        }
        
        /// <summary>
        /// Goes through the file retriever rather than the request interface, passing the key's
        /// DateModified along with the built path.
        /// </summary>
        public async Task<IFile> GetFile(IFileKey fileKey)
        {
            var filePath = FilePath(fileKey.FileGroupId, fileKey.FileId);
            var file = await _fileRetriever.GetFile(filePath, fileKey.DateModified);
            return file;
        }
    }
}
