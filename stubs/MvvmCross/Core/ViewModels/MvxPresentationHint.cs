// Stand-in for MvvmCross's presentation hint base (MvvmCross is not served by any registry here):
// Mitatix.App.Common's MvxDialogHint derives from it and view models hand it to ChangePresentation.
namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxPresentationHint
    {
    }
}
