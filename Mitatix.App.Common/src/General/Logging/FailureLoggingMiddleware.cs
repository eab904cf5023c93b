/*
 * Store middleware that forwards every message first and then, for the spectral classification
 * save failure message, sends its exception to the external analytics service tagged with the
 * project id. The analytics client is resolved from the MvvmCross container in Initialize, which
 * must run before Handle receives a failure message.
 */
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Wpf.Telemetries;
using MvvmCross.Platform;
using System;

namespace Mitatix.App.Common.General.Logging
{
    class FailureLoggingMiddleware : IMiddleware<AppState>
    {
        private IExternalAnalytics logger;

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            // Forwarding comes first, so the rest of the pipeline sees the message before any
            // tracking runs.
            next(message);

            if (message.MessageType == "SaveProjectMineralSpectralClassificationFailure")
            {
                var payload = message.To<SaveProjectMineralSpectralClassificationFailure>();

                string msg = "SaveProjectMineralSpectralClassification for project: " + payload.ProjectId;

                logger.TrackException(payload.Exception, msg);
            }
        }

        public void Initialize(IStore<AppState> store)
        {
            logger = Mvx.Resolve<IExternalAnalytics>();
        }
    }
}
