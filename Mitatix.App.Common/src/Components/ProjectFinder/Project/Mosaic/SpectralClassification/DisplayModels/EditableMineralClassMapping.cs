/*
 * Bindable editable form of a mineral class mapping, holding a title, short code, description, a
 * HaveColour and an observable list of ClassNumber items. Setters skip unchanged values, so
 * notifications fire only on real edits. The list is created once and is read-only, so views
 * follow its collection events rather than a property change.
 */
using System;
using System.ComponentModel;
using IXTADOR.Shared.Services.General.Colour;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
    public class EditableMineralClassMapping : MvxNotifyPropertyChanged
    {
        private HaveColour _colour;
        private string _title;
        private string _shortCode;
        private string _description;
        public MvxObservableCollection<ClassNumber> ClassNumbers { get; } = new MvxObservableCollection<ClassNumber>();

        public HaveColour Colour
        {
            get
            {
                return _colour;
            }
            set
            {
                // == compares references unless HaveColour defines its own operator, so assigning
                // a new object with the same R, G and B still raises a notification.
                if (_colour == value) return;
                _colour = value;
                RaisePropertyChanged(() => Colour);
                RaisePropertyChanged(() => Colour);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // Ordinal comparison, so a change only in case, such as quartz to Quartz, still
                // counts as a change.
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string ShortCode
        {
            get
            {
                return _shortCode;
            }
            set
            {
                if (string.Equals(_shortCode, value, StringComparison.Ordinal)) return;
                _shortCode = value;
                RaisePropertyChanged(() => ShortCode);
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }
    }
}
