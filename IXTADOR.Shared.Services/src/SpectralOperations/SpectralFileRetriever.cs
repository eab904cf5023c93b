/*
 * Fetches the data or header file for a box's spectral library or SOM image. Each public method
 * first asks the read model for the file groups of a box and class group. GetFile then scans those
 * groups for a matching file and hands its key to the group file retriever. Library and SOM
 * methods differ only in which read-model query they call. Data and header methods differ only in
 * the retrieveHeader flag.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public class SpectralFileRetriever : ISpectralFileRetriever
    {
        private readonly IBoxSomInfoReadModel _boxSomInfoReadModel;
        private readonly IFileGroupFileRetriever _groupFileRetriever;

        public SpectralFileRetriever(IBoxSomInfoReadModel boxSomInfoReadModel, IFileGroupFileRetriever groupFileRetriever)
        {
            _boxSomInfoReadModel = boxSomInfoReadModel;
            _groupFileRetriever = groupFileRetriever;
        }

        private async Task<IFile> GetFile(System.Collections.Generic.IEnumerable<SOMFileGroup> boxSomFileGroup, bool retrieveHeader)
        {
            SOMFile somfile = null;
            SOMFileGroup somfileGroup = null;
            foreach (var file in boxSomFileGroup)
            {
                foreach (var fileInGroup in file.Files)
                {
                    // A file counts as legacy only when it has LegacyData and no Extension; a
                    // non-null Extension always overrides.
                    var isLegacy = fileInGroup.LegacyData != null;
                    var extensionContainsData = false;

                    if (fileInGroup.Extension != null)
                    {
                        isLegacy = false;
                    }

                    if (isLegacy)
                    {
                        // IndexOf > 0 means a sub path that starts with .img or .slb at position 0
                        // does not count. This match is case-sensitive, unlike the lowercased
                        // Extension check.
                        extensionContainsData = fileInGroup.LegacyData.FilesubPath.IndexOf(".img") > 0 ||
                                                fileInGroup.LegacyData.FilesubPath.IndexOf(".slb") > 0;
                    }
                    else
                    {
                        extensionContainsData = fileInGroup.Extension.ToLower().Contains("img") ||
                                   fileInGroup.Extension.ToLower().Contains("slb");
                    }

                    // Data files need a positive FileTypeId plus an img or slb extension, while
                    // header files need only IsHeader. The break ends just the inner loop, so a
                    // match in a later group replaces an earlier one.
                    if ((fileInGroup.FileTypeId > 0 && !retrieveHeader) && extensionContainsData)
                    {
                        somfile = fileInGroup;
                        somfileGroup = file;
                        break;
                    }
                    else if (retrieveHeader && fileInGroup.IsHeader)
                    {
                        somfile = fileInGroup;
                        somfileGroup = file;
                        break;
                    }
                }
            }
            // An empty group list, or one with no matching file, throws FileNotFoundException.
            if (somfile == null) { throw new FileNotFoundException(); }

            // The group id string, file id and modified date together form the key the group
            // retriever loads.
            return await _groupFileRetriever.GetFile(new FileKey(somfileGroup.FileGroupIdString, somfile.FileId, somfile.DateModifiedDateTime));
        }

        public async Task<IFile> LibraryData(string boxId, MultiSomClassGroup group)
        {
            var sommeta = await _boxSomInfoReadModel.GetBoxLibraryInfoForBox(boxId, group);
            return await GetFile(sommeta, false);
        }

        public async Task<IFile> LibraryHeader(string boxId, MultiSomClassGroup group)
        {
            var sommeta = await _boxSomInfoReadModel.GetBoxLibraryInfoForBox(boxId, group);
           return await GetFile(sommeta, true);
        }

        public async Task<IFile> SomData(string boxId, MultiSomClassGroup group)
        {
            var sommeta = await _boxSomInfoReadModel.GetBoxSomImageInfoForBox(boxId, group);
            return await GetFile(sommeta, false);
        }

        public async Task<IFile> SomHeader(string boxId, MultiSomClassGroup group)
        {
            var sommeta = await _boxSomInfoReadModel.GetBoxSomImageInfoForBox(boxId, group);
            return await GetFile(sommeta, true);
        }
    }
}
