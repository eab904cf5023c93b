/*
 * Reports that fetching a borehole's spectral classification lock failed. It carries the borehole
 * id and the exception caught by the fetch action.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class FetchSpectralClassificationBoreholeLockFailed : Message, IBoreholeLockRetrievalFailed, IBoreholeSpecific
    {
        public new const string Type = "FetchSpectralClassificationBoreholeLockFailed";

        public string BoreholeId { get; }
        /// <summary>
        /// Whatever either awaited lock call threw, cancellation included.
        /// </summary>
        public Exception Exception { get; }

        public FetchSpectralClassificationBoreholeLockFailed(string boreholeId, Exception exception) : base(Type)
        {
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
