/*
 * Async action that polls the annotation zone boundary providers for every annotation group
 * instance of one borehole. It reads the borehole's annotation state from the store and dispatches
 * a started message. It then refreshes each group's provider and, where a published version
 * exists, a second provider with version "published", and dispatches succeeded. Any exception
 * inside the try dispatches failed instead. Groups are handled one after another, so the total
 * wait grows with the group count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using JetBrains.Annotations;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class DownloadBoreholeAnnotationInstancesAction : AsyncAction<AppState>, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = nameof(DownloadBoreholeAnnotationInstancesAction);

        public DownloadBoreholeAnnotationInstancesAction(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }

        public string BoreholeId { get; }

        /// <summary>
        /// dispatch receives a started message and then either succeeded or failed, in that order;
        /// getState is read once at the start.
        /// </summary>
        public override async Task Execute([NotNull] Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var boundaryProviderFactory = Mvx.Resolve<IBoundaryDataProviderFactory>();
            try
            {
                // These indexers throw if the project or borehole has no annotation state; the
                // catch then reports failure before any started message was sent.
                var boreholeAnnotationState = getState().AnnotationState.ProjectAnnotationStates[ProjectId]
                    .BoreholeAnnotationStates[BoreholeId];

                dispatch(new FetchBoreholeAnnotationInstancesStarted(ProjectId, BoreholeId));

                foreach (var annotationGroupInstance in boreholeAnnotationState.AnnotationGroupInstanceStates.Values)
                {
                    // refresh until data, but no longer than 10s
                    var config = new BoundaryViewConfig()
                    {
                        ProviderId = annotationGroupInstance.Instance.AnnotationGroupId,
                        ProviderType = BoundaryDataProviders.AnnotationZones,
                    };

                    var provider = boundaryProviderFactory.GetProvider(config, ProjectId, BoreholeId);
                    provider.Refresh();

                    // Polls up to ten more times, one second apart, while the provider reports no
                    // data, so one provider waits at most about ten seconds; running out of
                    // attempts is not an error and the loop just moves on.
                    for (int i = 0; i < 10 && !provider.HasData; i++)
                    {
                        await Task.Delay(1000);
                        provider.Refresh();
                    }

                    // The published provider is requested with a separate config that adds the
                    // version prop, and is polled the same way.
                    if (annotationGroupInstance.Instance.HasPublished)
                    {
                        // Get Published as well, if it's available
                        var publishedConfig = new BoundaryViewConfig()
                        {
                            ProviderId = annotationGroupInstance.Instance.AnnotationGroupId,
                            ProviderType = BoundaryDataProviders.AnnotationZones,
                            ProviderProps = new Dictionary<string, object>()
                            {
                                {"version", "published"}
                            }
                        };

                        provider = boundaryProviderFactory.GetProvider(publishedConfig, ProjectId, BoreholeId);
                        provider.Refresh();

                        for (int i = 0; i < 10 && !provider.HasData; i++)
                        {
                            await Task.Delay(1000);
                            provider.Refresh();
                        }
                    }
                }

                // Sent once every group has been polled, whether or not each provider ended up
                // with data.
                dispatch(new FetchBoreholeAnnotationInstancesSucceeded(ProjectId, BoreholeId));
            }
            catch (Exception exception)
            {
                dispatch(new FetchBoreholeAnnotationInstancesFailed(ProjectId, BoreholeId, exception));
            }
        }
    }
}
