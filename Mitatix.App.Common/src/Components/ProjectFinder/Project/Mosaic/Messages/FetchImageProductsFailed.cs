/*
 * An immutable message reporting that loading a borehole's image product hierarchy failed,
 * carrying the borehole id and the exception.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchImageProductsFailed : Message, IBoreholeSpecific
    {
        public const string Type = "FetchImageProductsFailed";
        public FetchImageProductsFailed(string boreholeId, Exception exception) : base(Type)
        {
            BoreholeId = boreholeId;
            Exception = exception;
        }

        /// <summary>
        /// The same exception is also returned to FetchBoreholeDetails, which may report it again
        /// in FetchBoreholeDetailsFailed.
        /// </summary>
        public Exception Exception { get; }
        public string BoreholeId { get; }
    }
}
