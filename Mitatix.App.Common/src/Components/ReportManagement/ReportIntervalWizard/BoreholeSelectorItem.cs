/*
 * Wraps one borehole as a list entry whose selection only changes while the item is enabled, so a
 * disabled item keeps whatever selected state it already had.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;

namespace Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard
{
    public class BoreholeSelectorItem
    {
        private bool _isSelected;
        
        public BoreholeState Borehole { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            
            set
            {
                // Object initializers must set IsEnabled before IsSelected, or the selection is
                // silently dropped.
                if (CanBeSelected)
                {
                    _isSelected = value;    
                }
            }
        }
        
        public string Name => Borehole?.Name;
        
        public bool IsEnabled { get; set; }
        
        public bool CanBeSelected => IsEnabled;
    }
}
