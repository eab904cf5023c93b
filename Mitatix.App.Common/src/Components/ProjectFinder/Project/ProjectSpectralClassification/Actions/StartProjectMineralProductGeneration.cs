/*
 * Brings each borehole's lock into line with the completion state shown on screen, then asks the
 * classification service to generate mineral products for the whole project. Execute passes its
 * stored fields to the static Run. Run dispatches Started and reads the project's lock list from
 * the app state. It rewrites, concurrently, each lock whose completion flag differs from its
 * borehole, waits for all of them and pauses. It then requests generation and dispatches Success
 * with the returned borehole ids. Any exception along the way dispatches Failure instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Mitatix.App.Common;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    class StartProjectMineralProductGeneration : AsyncAction<AppState>
    {
        /// <summary>
        /// These are set once in the constructor and passed unchanged to Run when Execute is
        /// called.
        /// </summary>
        private IClassificationProductModel classificationProductModel;
        private ILockRetriever lockRetriever;
        private string projectId;
        private IEnumerable<BoreholeProductDisplayModel> boreholes;

        public new const string Type = nameof(StartProjectMineralProductGeneration);

        public StartProjectMineralProductGeneration(
            string projectId,
            IEnumerable<BoreholeProductDisplayModel> boreholes,
            IClassificationProductModel classificationProductModel,
            ILockRetriever lockRetriever) : base(Type)
        {
            this.classificationProductModel = classificationProductModel;
            this.projectId = projectId;
            this.lockRetriever = lockRetriever;
            this.boreholes = boreholes;
        }

        public override async Task Execute(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // All logic lives in the static Run, so the same flow can be started without building
            // an action instance.
            await StartProjectMineralProductGeneration.Run(
                dispatch,
                getState,
                cancellationToken,
                this.projectId,
                this.boreholes,
                this.classificationProductModel,
                this.lockRetriever);
        }

        public static async Task Run(
            Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken,
            string projectId,
            IEnumerable<BoreholeProductDisplayModel> boreholes,
            IClassificationProductModel classificationProductModel,
            ILockRetriever lockRetriever)
        {
            try
            {
                dispatch(new StartProjectMineralProductGenerationStarted(projectId));

                // If the project is absent from state, or any object along this chain is null, the
                // resulting exception is caught below and reported as Failure.
                var locks = AppStateSelectors.GetProject(getState(), projectId)
                    .SpectralClassification.ProductStatus.Object.Locks;

                var updateLockTasks = new List<Task>();

                foreach (BoreholeProductDisplayModel borehole in boreholes)
                {
                    // Each lock is cast to IBoreholeLockData to match its borehole id against
                    // BoreholeState._id, and the first match is used; a lock that does not
                    // implement that interface makes the cast throw.
                    var @lock = locks.FirstOrDefault(
                        x => ((IBoreholeLockData)x).BoreholeId == borehole.BoreholeState._id);

                    // Boreholes with no lock, or whose lock already agrees, are skipped. For
                    // example, a lock with IsComplete false for a borehole showing true gets
                    // updated to true.
                    if (@lock != null && @lock.IsComplete != borehole.IsComplete)
                    {
                        var task = UpdateBoreholeLockAsync(
                            lockRetriever,
                            @lock,
                            borehole.IsComplete,
                            cancellationToken);

                        updateLockTasks.Add(task);
                    }
                }

                // With no updates queued this completes at once; if any update fails, the rethrown
                // exception skips generation and leads to Failure.
                await Task.WhenAll(updateLockTasks);

                // Microservice has no idea about our locks until we've updated the
                // locks and waited for our local store to update and save
                await Task.Delay(1000);

                var boreholesGenerating =
                    await classificationProductModel.StartProjectMineralProductGeneration(
                        projectId);

                // The borehole ids returned by the service are passed on as they are.
                dispatch(new StartProjectMineralProductGenerationSuccess(
                    projectId,
                    boreholesGenerating));
            }
            catch (Exception exception)
            {
                dispatch(new StartProjectMineralProductGenerationFailure(projectId, exception));
            }
        }

        /// <summary>
        /// Loads a fresh lock object using the project and borehole ids taken from the cached lock,
        /// then saves new data onto it.
        /// </summary>
        private static async Task UpdateBoreholeLockAsync(
            ILockRetriever lockRetriever,
            ISpectralClassificationLockData @lock,
            bool isComplete,
            CancellationToken cancellationToken)
        {
            var projectId = ((IBoreholeLockData)@lock).ProjectId;
            var boreholeId = ((IBoreholeLockData)@lock).BoreholeId;

            var boreholeLock = await lockRetriever
                .GetSpectralClassificationLock(projectId, boreholeId);

            // The lock is always saved as locked with no unlock reason, whatever its previous
            // state; only the completion flag comes from the caller.
            var lockData =  new SpectralClassificationBoreholeLockDataSaveFormat
            {
                isBoreholeLocked = true,
                unlockReason = null,
                isComplete = isComplete
            };

            await boreholeLock.SetLockData(lockData, cancellationToken);
        }
    }
}
