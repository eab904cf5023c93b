/*
 * Declares async access to a borehole's segmentation file groups, and to one file from such a
 * group as an IFile or a raw stream, with the group's creation date passed as a double.
 */
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Files
{
    public interface ISegmentationFileGroup
    {
        Task<IEnumerable<SegmentationFileGroup>> SemengationFileGroupsForABorehole(string boreholeId);
        Task<IFile> SemengationFile(SegmentationFileGroup.SegmentationFile segmentationFile, double segmentationFilegroupCreationDate);
        Task<Stream> SemengationFileAsStream(SegmentationFileGroup.SegmentationFile segmentationFile, double segmentationFilegroupCreationDate);
    }
}
