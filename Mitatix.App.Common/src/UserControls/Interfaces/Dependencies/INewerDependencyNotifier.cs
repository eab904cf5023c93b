/*
 * Dependents that can tell whether their base is newer.
 */
using IXTADOR.Shared.Services.General;
using System.Diagnostics.CodeAnalysis;

namespace Mitatix.App.Common.UserControls.Interfaces.Dependencies
{
    public interface INewerDependencyNotifier : IDependent
    {
        bool IsBaseNewer { get; }
    }
    /// <summary>
    /// The generic form requires an INewerBaseDependency as its base. It also exposes CaptureDates
    /// on the dependent itself, alongside those of the base.
    /// </summary>
    public interface INewerDependencyNotifier<TBase> : IDependent<TBase>, INewerDependencyNotifier where TBase : INewerBaseDependency
    {
        [SuppressMessage("Warnings", "AZ001", Justification = "Not actually a field")]
        CaptureDates CaptureDates { get; }
    }
}
