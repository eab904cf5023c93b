/*
 * Base for entries on the reports screen. Each entry supplies an icon name, title, description and
 * a CanShowReport rule. It also tracks whether it is the selected entry, which ReportsViewModel
 * sets when the selection changes.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Reports.ReportItems
{
    public abstract class ReportItem : MvxComponent<AppState>
    {
        public ReportItem(IStore<AppState> store) : base(store)
        {
        }

        public abstract bool CanShowReport { get; }

        bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public abstract string Icon { get; }

        public abstract string Title { get; }

        public abstract string Description { get; }
    }
}
