/*
 * Signals that a class-group fetch for a box has begun; it carries project and borehole ids too
 * but is marked only as box-specific.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    public class FetchBoxClassGroupsStarted : Message, IBoxSpecific
    {
        public const string Type = "FetchBoxClassGroupsStarted";
        public FetchBoxClassGroupsStarted(string projectId, string boreholeId, string boxId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
    }
}
