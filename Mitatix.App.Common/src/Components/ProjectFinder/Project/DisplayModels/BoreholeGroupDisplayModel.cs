/*
 * Wraps one borehole group as a selectable item whose Select command reports to a filter callback
 * supplied by its owner. The command does not change Selected; that changes only through the
 * public setter.
 */
using System;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using System.ComponentModel;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels
{
    public class BoreholeGroupDisplayModel : MvxNotifyPropertyChanged
    {
        #region Fields
        private bool _selected;
        #endregion



        public BoreholeGroupDisplayModel(BoreholeGroups group, Action<BoreholeGroupDisplayModel> filter)
        {
            Group = group;
            // When the item is already selected, the callback gets null, which lets the caller
            // treat a second tap as clearing the filter; otherwise it gets this item.
            Select = new MvxCommand(() =>
            {
                if (Selected)
                {
                    filter.Invoke(null);
                }
                else
                {
                    filter.Invoke(this);
                }
            });
        }

        public BoreholeGroups Group { get; }

        public string Title => Group.Title;

        public string Description => Group.Description;

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                {
                    return;
                }
                _selected = value;
                RaisePropertyChanged(() => Selected);
                RaisePropertyChanged(() => Selected);
            }
        }

        public ICommand Select { get; }
    }
}
