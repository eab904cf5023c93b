/*
 * Spectral classification message reporting a lock that was obtained, with the borehole id and the
 * returned lock data.
 */
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public interface ISpectralClassificationLockRetrievalSuccess : IBoreholeSpecific
    {
        ISpectralClassificationLockData Lock { get; }
    }
}
