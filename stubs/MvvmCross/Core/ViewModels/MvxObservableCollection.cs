// Stand-in for MvvmCross's MvxObservableCollection (MvvmCross is not served by any registry
// here): Mitatix.App.Common builds it empty or from a sequence and uses it as an ObservableCollection.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MvvmCross.Core.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }
}
