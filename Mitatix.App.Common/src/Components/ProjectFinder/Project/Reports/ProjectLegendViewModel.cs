/*
 * Keeps a bindable list of titled legend groups in step with a dictionary of legend holders keyed
 * by the same subject string. AddLegendForSubject stores the holder and appends a display group
 * titled with the subject. GetLegendForSubject reads the dictionary, and RemoveLegendForSubject
 * drops both entries. Store updates change nothing here, so the list changes only through these
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
    public class LegendCollectionDisplayModel : MvvmCross.Core.ViewModels.MvxNotifyPropertyChanged
    {
        private ObservableCollection<MineralLegendHolder.LegendDisplayModel> _legendItems;
        public ObservableCollection<MineralLegendHolder.LegendDisplayModel> LegendItems
        {
            get => _legendItems;
            set
            {
                // An unchanged value returns early, so bound views get no notification.
                if (Equals(_legendItems, value)) return;

                _legendItems = value;
                RaisePropertyChanged(nameof(LegendItems));
                RaisePropertyChanged(() => LegendItems);
            }
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                // Ordinal comparison, so titles differing only by case or culture still notify;
                // two nulls count as equal and return early.
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
    }
    public class ProjectLegendViewModel : MvxComponent<AppState>
    {
        public ObservableCollection<LegendCollectionDisplayModel> Legends { get; } =
            new ObservableCollection<LegendCollectionDisplayModel>();

        readonly Dictionary<string, MineralLegendHolder> _legendHolderDictionary =
            new Dictionary<string, MineralLegendHolder>();

        public ProjectLegendViewModel(IStore<AppState> store) : base(store)
        {
        }

        protected override void Update(AppState state)
        {
        }

        public void AddLegendForSubject(string subject, MineralLegendHolder legendHolder)
        {
            // Rejecting duplicates keeps each subject at most once in both the dictionary and
            // Legends, which RemoveLegendForSubject relies on when it matches by title.
            if (_legendHolderDictionary.ContainsKey(subject))
            {
                throw new Exception("Legend with given name already exists.");
            }

            _legendHolderDictionary.Add(subject, legendHolder);

            // The group's items are the holder's LegendCollection, so the group lists whatever
            // that property returns.
            Legends.Add(new LegendCollectionDisplayModel
            {
                Title = subject,
                LegendItems = legendHolder.LegendCollection
            });
        }

        public MineralLegendHolder GetLegendForSubject(string subject)
        {
            // An unknown subject yields null rather than throwing; a null subject throws, since
            // Dictionary rejects null keys.
            if (_legendHolderDictionary.ContainsKey(subject))
            {
                return _legendHolderDictionary[subject];
            }

            return null;
        }

        public void RemoveLegendForSubject(string subject)
        {
            // Matches on Title, which Add set to the subject; if no group has that title, the
            // dictionary entry is left in place.
            var legend = Legends.FirstOrDefault(x => x.Title == subject);
            if (legend != null)
            {
                Legends.Remove(legend);
                _legendHolderDictionary.Remove(subject);
            }
        }
    }
}
