/*
 * Announces that fetching a borehole's spectral classification lock has begun. A success or failed
 * message with the same borehole id follows.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class FetchSpectralClassificationBoreholeLockStarted : Message, IBoreholeSpecific
    {
        public new const string Type = "FetchSpectralClassificationBoreholeLockStarted";

        /// <summary>
        /// Used to pair this message with the later success or failure.
        /// </summary>
        public string BoreholeId { get; }

        public FetchSpectralClassificationBoreholeLockStarted(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }
    }
}
