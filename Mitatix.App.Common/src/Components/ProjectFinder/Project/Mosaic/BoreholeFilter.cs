/*
 * Defines the filters that choose which of a project's boreholes are shown. Every filter is built
 * on the same shared collection of display models. Load clears the filter's own Boreholes
 * collection and then refills it, and it writes a FilterInfo label onto each borehole it keeps.
 * Because the display model objects are shared, a label set by one filter stays on an object until
 * another filter's Load overwrites it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels;
using Mitatix.App.Common.ViewModels;
using IXTADOR.Shared.Services.Locks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    public abstract class BoreholeFilter
    {
        /// <summary>
        /// Holds the result of the last Load. The filter owns this collection and changes it in
        /// place, so bindings see Clear and Add notifications rather than a new collection.
        /// </summary>
        public ObservableCollection<BoreholeDisplayModel> Boreholes { get; } = new ObservableCollection<BoreholeDisplayModel>();
     
        public abstract string Name { get; }

        public abstract string Description { get; }

        public abstract Task Load(CancellationToken cancellationToken);

        /// <summary>
        /// The source list shared with the other filters; the filters here only read it and never
        /// add to it or remove from it.
        /// </summary>
        protected ObservableCollection<BoreholeDisplayModel> AllBoreholes { get; }

        public BoreholeFilter(ObservableCollection<BoreholeDisplayModel> boreholes)
        {
            AllBoreholes = boreholes;
        }
    }

    public class AllBoreholeFilter : BoreholeFilter
    {
        public override string Name { get; } = "All";

        public override string Description { get; } = "All boreholes";

        public AllBoreholeFilter(ObservableCollection<BoreholeDisplayModel> boreholes) : base(boreholes)
        {
        }

        public override async Task Load(CancellationToken cancellationToken)
        {
            // Copies every borehole and sets FilterInfo to null, which erases labels left by the
            // spectral classification filter.
            Boreholes.Clear();

            foreach (var borehole in AllBoreholes)
            {
                borehole.FilterInfo = null;
                Boreholes.Add(borehole);
            }
        }
    }

    public class SpectralClassificationBoreholeFilter : BoreholeFilter
    {
        public override string Name { get; } = "Spectral Classification";

        public override string Description { get; } = "Not completed spectral classifications";

        private ILockRetriever _lockRetriever;
        private string _projectId;

        public SpectralClassificationBoreholeFilter(ObservableCollection<BoreholeDisplayModel> boreholes,
            string projectId, ILockRetriever lockRetriever) : base(boreholes)
        {
            _lockRetriever = lockRetriever;
            _projectId = projectId;
        }

        public override async Task Load(CancellationToken cancellationToken)
        {
            // The list is cleared before the awaits, so it stays empty while the lock data is
            // fetched, and it remains empty if either call throws.
            Boreholes.Clear();

            var data = await _lockRetriever.GetSpectralClassificationProjectLockData(_projectId);
            var locks = await data.GetLocksData(cancellationToken);

            foreach (var borehole in AllBoreholes)
            {
                // A borehole with no matching lock gets null here; if several locks share a
                // borehole id, only the first one counts.
                var @lock = locks.FirstOrDefault(x => x.BoreholeId == borehole._id);

                // Keeps boreholes that have no lock or an unfinished one; a completed lock hides
                // the borehole.
                if (@lock == null || @lock.IsComplete == false)
                {
                    borehole.FilterInfo = GetLockMessage(@lock);
                    Boreholes.Add(borehole);
                }
            }
        }
        
        /// <summary>
        /// Maps a lock to the label shown for its borehole. A null lock gives null, and the
        /// caller's own lock gives "Yours". A locked borehole gives "Edited" or the LockedBy name;
        /// any other lock gives the UnlockedBy name. For example, IsMine false, IsBoreholeLocked
        /// true and LockedBy null yields "Edited".
        /// </summary>
        private string GetLockMessage(ISpectralClassificationLockData @lock)
        {
            if (@lock == null)
            {
                return null;
            }

            if (@lock.IsMine == true)
            {
                return "Yours";
            }

            if (@lock.IsBoreholeLocked)
            {
                if (@lock.LockedBy == null)
                {
                    return "Edited";
                }

                return "Last edited by" + System.Environment.NewLine + @lock.LockedBy;
            }

            return "Currently edited by" + System.Environment.NewLine + @lock.UnlockedBy;
        }
    }
}
