/*
 * Dialog model that moves every boundary of one classification to another. Setting Config resolves
 * the data provider and fills AvailableSchemas from it; Accept then rewrites matching SchemaIds
 * and sends them as updates through BulkUpdate. Config must be set before Accept is used.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.BoundaryData.Providers;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.BoundaryData.ViewModels
{
    public class ChangeSchemaForAllBoundariesViewModel : MvxViewModel
    {
        private readonly IBoundaryDataProviderFactory _dataProviderFactory;

        private IBoundaryDataProvider _dataProvider;

        private BoundaryViewConfig _config;

        private SchemaDisplayItem _changeToSchema;

        private SchemaDisplayItem _changeFromSchema;

        private string _error;

        /// <summary>
        /// Each read builds a new command; Close dismisses the dialog without changes.
        /// </summary>
        public ICommand CancelCommand => new MvxCommand(() => Close(this));

        /// <summary>
        /// The checks run in order. On a failure Error is set and the dialog stays open.
        /// </summary>
        public ICommand AcceptCommand => new MvxCommand(() =>
        {
            if (ChangeFromSchema == null)
            {
                Error = "Please select a classification to change.";
                return;
            }

            if (ChangeToSchema == null)
            {
                Error = "Please select a classification to change to.";
                return;
            }

            if (ChangeFromSchema == ChangeToSchema)
            {
                Error = "No changes can be made because the from and to classification is the same.";
                return;
            }

            var changedItems = new List<CrossReportDisplayItem>();
            // Items are changed in place before the call. For the annotation provider, BulkUpdate
            // then copies SchemaId into each instance's DefinitionId.
            foreach (var crossReportDisplayItem in _dataProvider.Boundaries)
            {
                if (crossReportDisplayItem.SchemaId == ChangeFromSchema.Id)
                {
                    crossReportDisplayItem.SchemaId = ChangeToSchema.Id;
                    changedItems.Add(crossReportDisplayItem);
                }
            }

            // With no matching boundary nothing is dispatched, but the dialog still closes.
            if (changedItems.Any())
            {
                _dataProvider.BulkUpdate(Enumerable.Empty<CrossReportDisplayItem>(), changedItems, Enumerable.Empty<CrossReportDisplayItem>());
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
                    // Schema items are appended as the provider holds them now, that is as of its
                    // last Refresh; the collection is not cleared first.
                    _dataProvider = _dataProviderFactory.GetProviderForCurrentContext(_config);
                    foreach (var schemaDisplayItem in _dataProvider.SchemaItems)
                    {
                        AvailableSchemas.Add(schemaDisplayItem);
                    }

                    // Both selections are reset so that choices made under an earlier config
                    // cannot carry over.
                    ChangeToSchema = null;
                    ChangeFromSchema = null;
                }
            }
        }

        public SchemaDisplayItem ChangeToSchema
        {
            get => _changeToSchema;
            set
            {
                if (Equals(_changeToSchema, value)) return;
                _changeToSchema = value;
                // AcceptCommand change is raised so bound views pick up a fresh command after a
                // selection change.
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => ChangeToSchema);
            }
        }

        public SchemaDisplayItem ChangeFromSchema
        {
            get => _changeFromSchema;
            set
            {
                if (Equals(_changeFromSchema, value)) return;
                _changeFromSchema = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => ChangeFromSchema);
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value)) return;
                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public ObservableCollection<SchemaDisplayItem> AvailableSchemas { get; } = new ObservableCollection<SchemaDisplayItem>();

        public ChangeSchemaForAllBoundariesViewModel(IBoundaryDataProviderFactory dataProviderFactory)
        {
            _dataProviderFactory = dataProviderFactory;
        }
    }
}
