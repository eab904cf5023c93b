/*
 * Carries the fetched class groups and the fetch time for one box, tagged with its project and
 * borehole. ClassGroups is the only property with a setter, so it can be replaced after
 * construction, while every other value is fixed by the constructor.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    using System.Collections.Generic;

    using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

    public class FetchBoxClassGroupsSuccess : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific
    {
        public const string Type = "FetchBoxClassGroupsSuccess";

        public FetchBoxClassGroupsSuccess(string projectId, string boreholeId, string boxId,  IEnumerable<MultiSomClassGroup> classGroups, DateTime at)
            : base(Type)
        {
            this.ClassGroups = classGroups;
            // FetchBoxClassGroups passes DateTime.Now here, so this is local time.
            this.AtTime = at;
            this.ProjectId = projectId;
            this.BoreholeId = boreholeId;
            this.BoxId = boxId;
        }

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public string BoxId { get; }

        public IEnumerable<MultiSomClassGroup> ClassGroups  { get; set; }

        public DateTime AtTime { get; }
    }
}
