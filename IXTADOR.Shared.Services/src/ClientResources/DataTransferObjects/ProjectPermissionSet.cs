using IXTADOR.Shared.Services.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    /// <summary>
    /// This resource set serves a different purpose than those of the PermissionResourceSet as 
    /// customers don't have to specify a sensor in order to ask -can i edit x-? This resource set 
    /// is simply used to identify permissions related to project-level actions
    /// <remarks>".../Project/{projectId}/Permissions"</remarks>
    /// </summary>
    public class ProjectPermissionSet : IMetaDataTransferContext
    {
        /// <summary>
        /// A project-level flag is true only when the service sends true; a missing key reads as
        /// false.
        /// </summary>
        public string ProjectId { get; set; }
        public bool CanEditDepthPoint { get; set; }
        public bool CanEditDepthSegment { get; set; }
        public bool CanEditBoxMask { get; set; }
        public bool CanEditQAQCBoxMask { get; set; }
        public bool CanEditCoreMask { get; set; }
        public bool CanEditQAQCCoreMask { get; set; }       
        public bool CanEditSpectralClassification { get; set; }

        /// <summary>
        /// This permissions item is used to determine if a user can save changes to a worspace - this includes annotations
        /// </summary>
        public bool CanEditWorkspaces { get; set; }

        public bool CanManageIntervalReports { get; set; }
        public bool CanEditProjectMinerals { get; set; }
        public bool CanAnnotate { get; set; }
        public bool CanShareReports { get; set; }
        public bool CanManageShares { get; set; }
        public bool CanExportData { get; set; }

        public MetaDataTransferContext MetaDataTransferContext { get; set; }
    }
}
