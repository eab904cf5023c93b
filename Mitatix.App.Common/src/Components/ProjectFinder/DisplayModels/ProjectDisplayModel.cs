/*
 * Wraps a ProjectState for display binding: it exposes a name, a one-letter grouping, location and
 * creation date, and borehole and box counts that are worked out lazily and cached in nullable
 * fields. Replacing Project clears both caches and raises a change for every derived property.
 * NotifyDetailPropertiesChanged and ForceBoxCountUpdate clear the caches when the project's
 * contents change but the reference stays the same, so the next read counts again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Mitatix.App.Common.Components.ProjectFinder.Project;

namespace Mitatix.App.Common.Components.ProjectFinder.DisplayModels
{
    public class ProjectDisplayModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Backing field for Name.</summary>
        private string _name;

        /// <summary>
        /// Clears the borehole cache here and the box cache through ForceBoxCountUpdate, raising a
        /// change for each, so bound views reread fresh counts after the boreholes change in place.
        /// </summary>
        public void NotifyDetailPropertiesChanged()
        {
            _boreholeCount = null;
            NotifyPropertyChanged(nameof(BoreholeCount));

            ForceBoxCountUpdate();
        }

        public string ProjectGrouping { get; }

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>Backing field for Project.</summary>
        private ProjectState _project;

        public ProjectState Project
        {
            get => _project;
            set
            {
                // An equal project skips every notification and keeps both caches as they are.
                if (Equals(_project, value))
                {
                    return;
                }

                _project = value;
                // Both caches are cleared before the notifications, so getters called by listeners
                // count from the new project.
                _boreholeCount = null;
                _boxCount = null;

                NotifyPropertyChanged(nameof(Continent));
                NotifyPropertyChanged(nameof(CountryName));

                NotifyPropertyChanged(nameof(CreationDate));
                NotifyPropertyChanged(nameof(CreationDateString));

                NotifyPropertyChanged(nameof(BoreholeCount));
                NotifyPropertyChanged(nameof(BoxCount));

                NotifyPropertyChanged();
            }
        }

        public string Continent => Project.ContinentName;

        public string CountryName => Project.CountryName;

        public DateTime CreationDate => Project.CreationDate;

        /// <summary>
        /// Gives the day without a leading zero, the current culture's abbreviated month name and a
        /// four-digit year.
        /// </summary>
        public string CreationDateString => CreationDate.ToString("d MMM yyyy");

        /// <summary>
        /// This cache is cleared when Project is replaced or the detail properties are refreshed,
        /// so the raised BoreholeCount change returns a freshly worked out value.
        /// </summary>
        private int? _boreholeCount;
        public int BoreholeCount
        {
            get
            {
                if (!_boreholeCount.HasValue)
                {
                    // A null Boreholes collection counts as zero and is cached like any other
                    // result.
                    _boreholeCount = Project.Boreholes?.Count ?? 0;
                }

                return _boreholeCount.Value;
            }
        }

        private int? _boxCount;
        public int BoxCount
        {
            get
            {
                if (!_boxCount.HasValue)
                {
                    // Each borehole adds its recorded BoxCount when that is positive, otherwise
                    // the size of its Boxes, or 0 if Boxes is null; e.g. one borehole with
                    // BoxCount 3 and one with BoxCount 0 and 2 boxes give 5.
                    _boxCount = Project.Boreholes?.Values?.Sum(x => x.BoxCount > 0 ? x.BoxCount : x.Boxes?.Count ?? 0) ?? 0;
                }

                return _boxCount.Value;
            }
        }

        public void ForceBoxCountUpdate()
        {
            _boxCount = null;

            NotifyPropertyChanged(nameof(BoxCount));
        }

        public ProjectDisplayModel(ProjectState project)
        {
            // A null or empty name becomes a single space, so the Substring below always has a
            // first character and such projects group under " ".
            Name = string.IsNullOrEmpty(project.Name) ? " " : project.Name;
            Project = project;
            // Depends on Name being set first; e.g. "alpha" groups under "A".
            ProjectGrouping = Name.Substring(0, 1).ToUpperInvariant();
        }

    }
}
