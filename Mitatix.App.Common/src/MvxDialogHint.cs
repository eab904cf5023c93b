/*
 * Wraps a view model in an MvvmCross presentation hint, so a presenter receiving the hint can read
 * which view model to present.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common
{
    public class MvxDialogHint : MvxPresentationHint
    {
        public MvxDialogHint(IMvxViewModel viewModelToPresent)
        {
            ViewModelToPresent = viewModelToPresent;
        }

        public IMvxViewModel ViewModelToPresent { get; }
    }
}
