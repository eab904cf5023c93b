/*
 * Builds the quality-assurance messages the app dispatches. Services are resolved from the
 * MvvmCross container at creation time, so each returned action carries its own dependencies. The
 * fetch and submit creators return async actions that only do their work when executed. The
 * override-item and error-clearing creators return plain messages that carry no services.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Masking.QualityAssurance.Actions
{
    public static class ActionCreator
    {
        public static Message LoadQualityAssuranceForBorehole(string projectId, string boreholeId, bool force)
        {
            // Resolved on every call rather than cached, so each action gets whatever store is
            // registered when it is created.
            var qualityStore = Mvx.Resolve<IQualityStore>();

            return new FetchBoreholeQualityAssurance(projectId, boreholeId, qualityStore, force);
        }

        public static Message LoadQualityAssuranceForProject(string projectId, bool force)
        {
            var qualityStore = Mvx.Resolve<IQualityStore>();

            return new FetchProjectQualityAssurance(projectId, qualityStore, force);
        }

        public static Message CreateQaqcOverrideItem(
            string projectId,
            string boreholeId,
            string boxId,
            Sensor sensor,
            NavigationState.EditingState editingState,
            bool qaqc)
        {
            var message = new CreateQaqcOverrideItem(projectId, boreholeId, boxId, sensor, editingState, qaqc);

            return message;
        }

        public static Message SubmitQaqcOverrideItems(
            string projectId,
            string boreholeId,
            NavigationState.EditingState editingState)
        {
            // Despite its name, this variable holds the product override service, which is passed
            // as the action's IProductOverride argument.
            var qualityStore = Mvx.Resolve<IProductOverride>();
            // The submit action uses this read model to look up each tray's mask product id before
            // overriding it.
            var productHeirarchy = Mvx.Resolve<IImageMaskProductHierarchyReadModel>();

            var message = new SubmitQaqcOverrideItems(projectId, boreholeId, editingState, qualityStore, productHeirarchy);

            return message;
        }

        public static Message ClearQualityAssuranceOverrideError()
        {
            var message = new ClearQualityAssuranceOverrideError();

            return message;
        }
    }
}
