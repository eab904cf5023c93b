/*
 * Project-specific alias for a file type, giving a display name, description, info URL, optional
 * SOM level and advanced-user flag, plus the attached User and an integer last-update time.
 */
using System;
using IXTADOR.Shared.Services.SpectralOperations;

namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public class FileTypeAlias
    {
        public String _id { get; set; }
        public int FileTypeID { get; set; }
        public String ProjectId { get; set; }
        public String AliasDisplayName { get; set; }
        public String AliasDescription { get; set; }
        public SomLevel? SOMLEVELNAME { get; set; }
        public String InfoUrl { get; set; }
        public Boolean AdvancedUser { get; set; }
        public User User { get; set; }
        public int LastUpdateTime { get; set; }

    }
}
