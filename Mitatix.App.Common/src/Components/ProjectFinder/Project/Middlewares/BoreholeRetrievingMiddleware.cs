/*
 * After a FetchProjectsSucceeded message passes down the pipeline, dispatches an action fetching
 * boreholes for the returned projects; Initialize does nothing.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Middlewares
{
    public class BoreholeRetrievingMiddleware : IMiddleware<AppState>
    {
        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            // Forwarding first lets later middleware and state handling see the project list
            // before the borehole fetch is dispatched.
            next(message);
            if (message.MessageType == FetchProjectsSucceeded.Type)
            {
                var fetchProjectsSucceeded = message as FetchProjectsSucceeded;
                store.Dispatch(ActionCreator.FetchAllBoreholes(fetchProjectsSucceeded.Projects));
            }
        }

        public void Initialize(IStore<AppState> store)
        {
            return;
        }
    }
}
