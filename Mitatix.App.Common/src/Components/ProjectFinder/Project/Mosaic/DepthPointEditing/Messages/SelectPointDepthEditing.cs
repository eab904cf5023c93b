/*
 * Message that selects a borehole for depth point editing; it carries the project id, the borehole
 * id and the borehole name, and does no work itself.
 */
using System;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages
{
    public class SelectPointDepthEditing : Message
    {
        public const string Type = "SelectPointDepthEditing";

        public string BoreholeId { get; }

        public string BoreholeName { get; }

        public string ProjectId { get; }

        /// <summary>
        /// The parameters run in this order: project id, borehole id, name.
        /// </summary>
        public SelectPointDepthEditing(string projectId, string boreholeId, string boreholeName) : base(Type)
        {
            BoreholeId = boreholeId;
            BoreholeName = boreholeName;
            ProjectId = projectId;
        }
    }
}
