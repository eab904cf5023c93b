/*
 * Defines shared-view payloads. SharedViewDto is the full view, with creator, view statistics and
 * three timestamps read through UnixDateTimeConverter. CreateShareRequestDto and
 * UpdateShareRequestDto carry the name, project, borehole and WorkspaceDTO view data a client
 * sends; the update also carries _id. CreateShareResponseDto returns only the ShareUrl.
 */
using System;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    public class SharedViewDto
    {
        public string _id { get; set; }

        public string Name { get; set; }

        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        public string ShareUrl { get; set; }

        public string ProjectName { get; set; }

        public string BoreholeName { get; set; }

        public CreatedBy CreatedBy { get; set; }

        /// <summary>
        /// These timestamps are non-nullable, so any that are absent from the JSON keep
        /// default(DateTime).
        /// </summary>
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime CreatedDate { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime DateModified { get; set; }

        public WorkspaceDTO ViewData { get; set; }

        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime LastViewedDate { get; set; }

        public int LastViewed30DayCount { get; set; }

        public int TotalViews { get; set; }
    }

    /// <summary>
    /// Identifies the view's creator by identifier and email only.
    /// </summary>
    public class CreatedBy
    {
        public string _id { get; set; }

        public string Email { get; set; }
    }

    public class CreateShareRequestDto
    {

        public string Name { get; set; }

        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        public WorkspaceDTO ViewData { get; set; }
    }

    public class UpdateShareRequestDto
    {
        public string _id { get; set; }

        public string Name { get; set; }

        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        public WorkspaceDTO ViewData { get; set; }
    }


    public class CreateShareResponseDto
    {
        public string ShareUrl { get; set; }
    }
}
