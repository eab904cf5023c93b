/*
 * Message marking the end of a borehole's box-data fetch; its constructor takes the project id
 * first and the borehole id second.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class FetchBoreholeBoxDataCompleted : Message, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeBoxDataCompleted";

        public FetchBoreholeBoxDataCompleted(string projctId, string boreholeId)
            : base(Type)
        {
            BoreholeId = boreholeId;
            ProjectId = projctId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
