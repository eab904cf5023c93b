/*
 * Message marking the start of a borehole's box-data fetch; unlike the completion message, it
 * carries only the borehole id.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class FetchBoreholeBoxDataStarted : Message, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeBoxDataStarted";

        public FetchBoreholeBoxDataStarted(string boreholeId)
            : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
