/*
 * Extends the shared file DTOs: a SOM file adds an IsHeader flag, and a SOM file group lists
 * SOMFile items.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects
{
    public class SOMFile : File
    {
        public bool IsHeader { get; set; }
    }

    public class SOMFileGroup : FileGroup
    {
        public List<SOMFile> Files { get; set; }
    }
}
