/*
 * Forwards every message down the chain first, then reacts to AddExternalReportToBoreholeItems by
 * turning each imported report into a view model. Each such view model is added to the current
 * borehole items container.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.MIddlewares
{
    class ReportMiddleware : IMiddleware<AppState>
    {
        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            next(message);

            // Other message types pass through without further work.
            if (message.MessageType == "AddExternalReportToBoreholeItems")
            {
                var msg = message.To<AddExternalReportToBoreholeItems>();
                var reportViewModelFactory = Mvx.Resolve<IReportViewModelFactory>();
                var itemsCollection = BoreholeItemsContainerViewModel.GetCurrent();

                // With no current container, the imported reports are dropped.
                if(itemsCollection != null)
                {
                    foreach (var report in msg.ImportedReports)
                    {
                        // Reports that the factory can't turn into a view model are skipped.
                        var viewModel = reportViewModelFactory.GetViewModelForReport(null, report, null);
                        if (viewModel != null)
                            itemsCollection.AddItemFromBackgroundThread(viewModel);
                    }
                }
            }
        }

        public void Initialize(IStore<AppState> store)
        {
           
        }
    }
}
