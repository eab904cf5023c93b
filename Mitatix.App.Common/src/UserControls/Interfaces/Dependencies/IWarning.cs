/*
 * Warning text together with a flag that says whether a warning applies.
 */
namespace Mitatix.App.Common.UserControls.Interfaces.Dependencies
{
    public interface IWarning
    {
        string WarningMessage { get; }
        bool HasWarning { get; }
    }
}
