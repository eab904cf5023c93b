/*
 * Reports a completed borehole fetch for one project, carrying the boreholes with a
 * caller-supplied timestamp.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchBoreholesSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchBoreholesSuccess";

        /// <summary>
        /// The boreholes sequence is kept as the same reference that was passed in. The timestamp
        /// is whatever the caller passed as now.
        /// </summary>
        public FetchBoreholesSuccess(string projectId, IEnumerable<Borehole> boreholes, DateTime now) : base(Type)
        {
            Boreholes = boreholes;
            ProjectId = projectId;
            AtTime = now;
        }

        public string ProjectId { get; }
        public DateTime AtTime { get; }
        public IEnumerable<Borehole> Boreholes { get; }
    }
}
