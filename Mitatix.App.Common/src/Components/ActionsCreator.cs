/*
 * Builds the Redux messages that components send for project, borehole, box and editing
 * navigation, and for loading or updating project data. The load and update factories resolve a
 * read model or the borehole metadata service from the MvvmCross container when they are called,
 * then pass it into the message so the message carries its own dependency. The selection factories
 * only wrap ids. Two factories hand off to other creators instead of building a message. Nothing
 * here dispatches; the caller sends the returned message to the store, where reducers such as
 * NavigationState.Reduce match it by type.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Lithology;
using MvvmCross.Platform;
using Mitatix.App.Common.Components.AuditTrail.Messages;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Actions;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.Lithology;

namespace Mitatix.App.Common.Components
{
    /// <summary>
    /// Stateless: every member is static and keeps nothing between calls.
    /// </summary>
    public class ActionsCreator
    {
        public static Message LoadBoreholes(string projectId)
        {
            // The read model is resolved here, when the message is built, not when it is later
            // handled. The other load and update factories follow the same pattern.
            var readModel = Mvx.Resolve<IBoreholeReadModel>();
            return new ProjectFinder.Project.FetchBoreholes(projectId, readModel);
        }

        public static Message LoadBoreholeGroups(string projectId)
        {
            var readModel = Mvx.Resolve<IBoreholeGroupReadModel>();
            return new ProjectFinder.Project.FetchBoreholeGroups(projectId, readModel);
        }

        public static Message LoadPermissions(string projectId)
        {
            var readModel = Mvx.Resolve<IProjectReadModel>();
            return new ProjectFinder.Project.LoadProjectPermissions(projectId, readModel);
        }

        public static Message LoadProjectReports(string projectId)
        {
            var readModel = Mvx.Resolve<IBoreholeProductReadModel>();
            return new ProjectFinder.Project.FetchProjectReports(projectId, readModel);
        }

        public static Message LoadPixelSize(string projectId)
        {
            // Pixel size and external report collections come from the borehole metadata service,
            // not from a read model.
            var metadataService = Mvx.Resolve<IBoreholeMetadataService>();
            return new ProjectFinder.Project.FetchProjectPixelSize(projectId, metadataService);
        }

        public static Message LoadExternalReportCollections(string projectId)
        {
            var metadataService = Mvx.Resolve<IBoreholeMetadataService>();
            return new ProjectFinder.Project.FetchProjectExternalReportCollections(projectId, metadataService);
        }

        public static Message LoadWorkspaces(string projectId)
        {
            var readModel = Mvx.Resolve<IXTADOR.Shared.Services.Workspace.IWorkspaceReadModel>();
            return new ProjectFinder.Project.Workspace.Actions.LoadWorkspaces(projectId, readModel);
        }

        public static Message FetchCoreLogSchemaFor(string projectId, string typeKey, System.DateTime? modifiedDate)
        {
            // Unlike the other factories, the resolved service is the first constructor argument.
            // modifiedDate is passed through as given, including null.
            return new FetchCoreLogSchemaForProject(Mvx.Resolve<IXTADOR.Shared.Services.Lithology.ICoreLogReadModel>(), projectId, typeKey, modifiedDate);
        }

        public static Message UpdatePixelSize(string projectId, double pixelSize)
        {
            // Sets the pixel size for the whole project. UpdateBoreholePixelSize below sets it for
            // one borehole and also needs the borehole id.
            var metadataService = Mvx.Resolve<IBoreholeMetadataService>();
            return new ProjectFinder.Project.Messages.UpdatePixelSize(projectId, metadataService, pixelSize);
        }

        public static Message UpdateBoreholePixelSize(string projectId, string boreholeId, double pixelSize)
        {
            var metadataService = Mvx.Resolve<IBoreholeMetadataService>();
            return new ProjectFinder.Project.Messages.UpdateBoreholePixelSize(projectId, boreholeId, metadataService, pixelSize);
        }

        public static Message UpdateBoreholeIsInFeet(string projectId, string boreholeId, bool inFeet)
        {
            var metadataService = Mvx.Resolve<IBoreholeMetadataService>();
            return new ProjectFinder.Project.Messages.UpdateBoreholeIsInFeet(projectId, boreholeId, metadataService, inFeet);
        }

        public static Message SelectProject(string projectId, string clientId)
        {
            // Carries no service. NavigationState.Reduce takes client and project from it and
            // clears borehole, box and editing mode. PointerState.Reduce empties its hover items.
            return new ProjectFinder.Messages.SelectProject(projectId, clientId);
        }

        public static Message SelectBorehole(string projectId, string boreholeId)
        {
            // NavigationState.Reduce keeps the editing mode for this message but clears the
            // selected box.
            return new ProjectFinder.Project.Messages.SelectBoreholeMessage(projectId, boreholeId);
        }

        public static Message UnselectProject()
        {
            return new ProjectFinder.Messages.UnselectProject();
        }

        public static Message UnselectBoreholeKeepCurrentlyEdited()
        {
            // KeepEditState makes NavigationState.Reduce clear borehole and box while keeping
            // CurrentlyEditing, so DepthPointEditing, for example, stays active.
            return new ProjectFinder.Project.Messages.UnselectBoreholeMessage(new ProjectFinder.Project.Messages.UnselectBoreholeOptions() { KeepEditState = true });
        }

        public static Message UnselectBorehole()
        {
            // Without options, the reducer keeps the editing mode only if the message itself
            // reports KeepEditState.
            return new ProjectFinder.Project.Messages.UnselectBoreholeMessage();
        }

        public static Message UnselectEditing()
        {
            // The reducer keeps every selected id and puts the editing mode back to None.
            return new ProjectFinder.Project.Messages.UnselectEditingMessage();
        }

        public static Message SelectBox(string boxId)
        {
            // Changes only the selected box; the editing mode is kept.
            return new SelectBoxMessage(boxId);
        }

        public static Message UnselectBox()
        {
            return new UnselectBoxMessage();
        }

        public static Message SelectPointDepthEditing(string projectId, string boreholeId, string boreholeName)
        {
            // NavigationState.Reduce switches to DepthPointEditing and clears the box for this
            // message; it does not read boreholeName.
            return new ProjectFinder.Project.Mosaic.DepthPointEditing.Messages.SelectPointDepthEditing(projectId, boreholeId, boreholeName);
        }

        public static Message SelectBoxMaskEditing(string projectId, string boreholeId)
        {
            // Box and core mask editing share one message type. Only the EditingState differs, and
            // the reducer copies it into CurrentlyEditing.
            return new SelectTrayMaskEditing(projectId, boreholeId, NavigationState.EditingState.BoxMaskEditing);
        }

        public static Message SelectCoreMaskEditing(string projectId, string boreholeId)
        {
            return new SelectTrayMaskEditing(projectId, boreholeId, NavigationState.EditingState.CoreMaskEditing);
        }

        /// <summary>
        /// Same message as the mosaic's ActionsCreator.LoadBoreholeDetails.
        /// </summary>
        public static Message LoadBoreholeDetails(string projectId, string boreholeId, System.Action doneCallback = null)
        {
            // doneCallback, null by default, is handed on untouched.
            return ProjectFinder.Project.Mosaic.ActionsCreator.LoadBoreholeDetails(projectId, boreholeId, doneCallback);
        }

        public static Message SelectSegmentDepthEditing(string projectId, string boreholeId)
        {
            return new ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages.SelectSegmentDepthEditing(projectId, boreholeId);
        }

        public static Message ViewAuditHistory<T>(MvxComponent<T> component, string boxId)
        {
            // Forwards the component and box id unchanged to the audit trail creator.
            return AuditTrail.Messages.ActionCreator.ViewBoxAuditHistory<T>(component, boxId);
        }
    }
}
