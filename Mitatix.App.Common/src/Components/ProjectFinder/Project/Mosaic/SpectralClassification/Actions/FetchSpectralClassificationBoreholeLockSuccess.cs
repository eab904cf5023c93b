/*
 * Reports a successfully fetched spectral classification lock for one borehole. It carries the
 * borehole id and the lock data.
 */
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class FetchSpectralClassificationBoreholeLockSuccess : Message, ISpectralClassificationLockRetrievalSuccess, IBoreholeSpecific
    {
        public new const string Type = "FetchSpectralClassificationBoreholeLockSuccess";

        public string BoreholeId { get; }
        /// <summary>
        /// Holds the value GetLockData returned, passed in as the segmentEditingLock argument.
        /// </summary>
        public ISpectralClassificationLockData Lock { get; }

        public FetchSpectralClassificationBoreholeLockSuccess(string boreholeId, ISpectralClassificationLockData segmentEditingLock) : base(Type)
        {
            BoreholeId = boreholeId;
            Lock = segmentEditingLock;
        }
    }
}
