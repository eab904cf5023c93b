/*
 * Returns the mineral colour resolver for a given project.
 */
using IXTADOR.Shared.Services.Mineral;

namespace Mitatix.App.Common.General.Factories
{
    public interface IMineralColorResolverFactory
    {
        IMineralColorResolver GetResolver(string projectId);
    }
}
