/*
 * An immutable message reporting that the combined borehole details fetch failed. It carries the
 * borehole id and the first exception found among the parallel requests.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoreholeDetailsFailed : Message, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeDetailsFailed";
        public FetchBoreholeDetailsFailed(string boreholeId, Exception exception) : base(Type)
        {
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public Exception Exception { get; }
        public string BoreholeId { get; }
    }
}
