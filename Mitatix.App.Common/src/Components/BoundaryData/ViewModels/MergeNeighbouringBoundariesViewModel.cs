/*
 * Dialog model that joins each boundary to the boundary just above it when they share a
 * classification, and optionally a description. Setting Config resolves the data provider; Accept
 * walks the boundaries by start depth and sends one update-plus-delete per merge through
 * BulkUpdate, then closes.
 */
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.BoundaryData.Providers;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.BoundaryData.ViewModels
{
    public class MergeNeighbouringBoundariesViewModel : MvxViewModel
    {
        private readonly IBoundaryDataProviderFactory _dataProviderFactory;

        private IBoundaryDataProvider _dataProvider;

        private BoundaryViewConfig _config;

        private bool _enforceSameDescription;

        public ICommand CancelCommand => new MvxCommand(() => Close(this));

        public ICommand AcceptCommand => new MvxCommand(() =>
        {
            // Boundaries are visited by ascending start depth, and each one probes the depth 0.05
            // above its own start.
            foreach (var boundary in _dataProvider.Boundaries.OrderBy(x => x.From))
            {
                // Example: with A at 10–20 and B at 20–30, B probes 19.95. If A is returned and
                // matches, A.To becomes 30, A is sent as an update and B as a delete.
                var referenceBoundary = _dataProvider.Boundaries.GetBoundaryAtDepth(boundary.From - 0.05);
                if (referenceBoundary == null) continue;
                // A boundary that still covers the probe depth itself is not merged with itself.
                if (referenceBoundary == boundary) continue;
                if (referenceBoundary.SchemaId != boundary.SchemaId) continue;
                // Description equality applies only when the user turned it on.
                if (EnforceSameDescription && referenceBoundary.Description != boundary.Description) continue;
                referenceBoundary.To = boundary.To;
                _dataProvider.BulkUpdate(Enumerable.Empty<CrossReportDisplayItem>(), new[] { referenceBoundary },
                    new[] { boundary });
            }

            Close(this);
        });

        public BoundaryViewConfig Config
        {
            get => _config;
            set
            {
                if (Equals(_config, value)) return;
                _config = value;
                RaisePropertyChanged(() => Config);
                if (_config != null)
                {
                    // The provider is resolved only for a non-null config, so Accept depends on
                    // Config having been set.
                    _dataProvider = _dataProviderFactory.GetProviderForCurrentContext(_config);
                }
            }
        }

        public bool EnforceSameDescription
        {
            get => _enforceSameDescription;
            set
            {
                if (_enforceSameDescription == value) return;
                _enforceSameDescription = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => EnforceSameDescription);
            }
        }

        public MergeNeighbouringBoundariesViewModel(IBoundaryDataProviderFactory dataProviderFactory)
        {
            _dataProviderFactory = dataProviderFactory;
        }
    }
}
