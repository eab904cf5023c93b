/*
 * A dependency base that also carries its capture dates.
 */
using IXTADOR.Shared.Services.General;

namespace Mitatix.App.Common.UserControls.Interfaces.Dependencies
{
    public interface INewerBaseDependency : IBaseDependency
    {
        CaptureDates CaptureDates { get; }
    }
}
