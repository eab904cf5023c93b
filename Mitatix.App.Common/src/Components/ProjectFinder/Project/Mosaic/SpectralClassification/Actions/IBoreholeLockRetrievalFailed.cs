/*
 * Spectral classification message reporting a failed borehole lock request, with the borehole id
 * and the exception.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public interface IBoreholeLockRetrievalFailed : IBoreholeSpecific
    {
        Exception Exception { get; }
    }
}
