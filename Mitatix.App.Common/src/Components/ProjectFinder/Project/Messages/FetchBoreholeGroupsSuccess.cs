/*
 * Reports a completed borehole-group fetch for one project. It carries the returned groups
 * together with a timestamp supplied by the caller.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchBoreholeGroupsSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchBoreholeGroupsSuccess";

        /// <summary>
        /// The time comes in as an argument instead of being read from the clock here, so the
        /// message records whatever moment the caller chose. The groups sequence is stored as the
        /// same reference it was given.
        /// </summary>
        public FetchBoreholeGroupsSuccess(string projectId, IEnumerable<BoreholeGroups> boreholes, DateTime now) : base(Type)
        {
            BoreholeGroups = boreholes;
            ProjectId = projectId;
            AtTime = now;
        }

        public string ProjectId { get; }
        public DateTime AtTime { get; }
        public IEnumerable<BoreholeGroups> BoreholeGroups { get; }
    }
}
