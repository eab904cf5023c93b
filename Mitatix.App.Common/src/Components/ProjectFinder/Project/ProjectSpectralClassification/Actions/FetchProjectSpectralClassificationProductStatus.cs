/*
 * Loads a project's spectral classification product status, which pairs the classification
 * products with the project's current lock data, and reports the outcome as Redux messages.
 * Execute delegates to the static Run, so other actions can run the same fetch inline. Run reads
 * the cached status from the state and returns early while it is fresh, unless force is set.
 * Otherwise it dispatches Started, awaits the products and the lock data, and dispatches Success
 * carrying a combined ProductStatus. Any exception along the way is turned into a single Failed
 * message, so callers of Run never see it thrown.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class FetchProjectSpectralClassificationProductStatus : AsyncAction<AppState>
    {
        public const string Type =
            "FetchProjectSpectralClassificationProductStatus";

        readonly string projectId;
        readonly IClassificationProductModel classificationProductModel;
        readonly ILockRetriever lockRetriever;
        readonly bool force;
        readonly bool? includeChanges;

        public FetchProjectSpectralClassificationProductStatus(string projectId,
            IClassificationProductModel classificationProductModel,
            ILockRetriever lockRetriever,
            bool force, bool? includeChanges = null)
            : base(Type)
        {
            this.projectId = projectId;
            this.classificationProductModel = classificationProductModel;
            this.lockRetriever = lockRetriever;
            this.force = force;
            this.includeChanges = includeChanges;
        }

        public override Task Execute(
            System.Action<Message> dispatch,
            System.Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, projectId,
                classificationProductModel, lockRetriever, force, includeChanges);
        }

        public static async Task Run(System.Action<Message> dispatch, System.Func<AppState> getState,
            CancellationToken cancellationToken, string projectId,
            IClassificationProductModel classificationProductModel,
            ILockRetriever lockRetriever, bool force, bool? includeChanges)
        {
            try
            {
                var projectState = getState().GetProject(projectId).SpectralClassification;
                // When the cached status is fresh and force is false, nothing is dispatched at
                // all, not even Started, so no loading state is entered.
                if (!force && projectState.ProductStatus.IsFresh()) return;

                dispatch(new FetchProjectSpectralClassificationProductStatusStarted(projectId));

                // includeChanges is passed through unchanged, and it stays null when the
                // constructor's default is used.
                var products =
                    await
                        classificationProductModel.GetProjectSpectralClassificationProductStatus(
                            projectId, includeChanges);

                // Lock data is fetched only after the products have arrived. A failure in either
                // call skips the Success dispatch, and the catch reports it instead.
                var projectLocks =
                    await lockRetriever.GetSpectralClassificationProjectLockData(projectId);
                // The lock list is materialized with ToList here, so the ProductStatus holds a
                // fixed list rather than a lazily evaluated sequence.
                var locks =
                    (await projectLocks.GetLocksData(cancellationToken)).ToList();

                var productStatus = new ProductStatus
                {
                    Products = products,
                    Locks = locks
                };

                dispatch(new FetchProjectSpectralClassificationProductStatusSuccess(projectId,
                    productStatus));
            }
            catch (System.Exception exception)
            {
                dispatch(new FetchProjectSpectralClassificationProductStatusFailed(projectId,
                    exception
                ));
            }
        }
    }

    /// <summary>
    /// Dispatched just before the network calls begin. As an IProjectSpecific message, it is tied
    /// to the project id that it carries.
    /// </summary>
    public class FetchProjectSpectralClassificationProductStatusStarted : Message, IProjectSpecific
    {
        public const string Type =
            "FetchProjectSpectralClassificationProductStatusStarted";

        public string ProjectId { get; }

        public FetchProjectSpectralClassificationProductStatusStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }

    /// <summary>
    /// Carries the combined products and locks that were assembled in Run.
    /// </summary>
    public class FetchProjectSpectralClassificationProductStatusSuccess : Message, IProjectSpecific
    {
        public const string Type =
            "FetchProjectSpectralClassificationProductStatusSuccess";

        public string ProjectId { get; }
        public ProductStatus ProductStatus { get; }

        public FetchProjectSpectralClassificationProductStatusSuccess(string projectId,
            ProductStatus products) : base(Type)
        {
            ProjectId = projectId;
            ProductStatus = products;
        }
    }
    

    /// <summary>
    /// Carries the exception that was caught, so the handlers of this message can inspect the
    /// cause.
    /// </summary>
    public class FetchProjectSpectralClassificationProductStatusFailed : Message, IProjectSpecific
    {
        public const string Type =
            "FetchProjectSpectralClassificationProductStatusFailed";

        public string ProjectId { get; }
        public System.Exception Exception { get; }

        public FetchProjectSpectralClassificationProductStatusFailed(string projectId,
            System.Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }
    }
}
