/*
 * Derives the user's feature flags from the authentication context whenever a
 * UserContextChangedMessage reaches the reducer. Each flag comes from one named role check. Four
 * editing flags are also granted to holders of the "Administrators" or "ProjectAdministrator"
 * role. A null context resets everything to a fresh default instance, and any other message type
 * returns the input untouched.
 */
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Authentication;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.FeaturePermissions
{
    public class FeaturePermissionSetState
    {
        /// <summary>
        /// The setters are private, so within this type these flags change only in Reduce.
        /// </summary>
        public bool IsTCUser { get; private set; }
        public bool IsSuperuser { get; private set; }
        public bool IsServiceProvider { get; private set; }
        public bool IsProjectOwner { get; private set; }
        public bool HasCoreMaskingRole { get; private set; }
        public bool HasBoxMaskingRole { get; private set; }
        public bool HasDepthEditingRole { get; private set; }
        public bool HasMaskingQAQCRole { get; private set; }
        public bool HasSpectralGeologyRole { get; private set; }
        public bool HasCoreLoggingRole { get; private set; }
        public bool HasIntervalReportCreatorRole { get; private set; }
        public bool HasWorkspaceRole { get; private set; }
        public bool HasManageWebShareRole { get; private set; }
        public bool HasMineralColourEditorRole { get; private set; }
        public bool HasICDataImporterRole { get; private set; }
        public bool HasProcessAllocatorRole { get; private set; }
        public bool HasMineralManagerRole { get; private set; }
        public bool HasDownloaderRole { get; private set; }
        public bool HasReportableRequests { get; private set; }

        /// <summary>
        /// Starts empty, so a state that has never seen a context holds an empty list rather than
        /// null. The whole list is replaced by the context's FeatureUserRoles on each context
        /// change.
        /// </summary>
        public List<string> FeatureUserRoles { get; private set; } = new List<string>();

        public static FeaturePermissionSetState Reduce(FeaturePermissionSetState input, Message message)
        {
            if (message.MessageType == UserContextChangedMessage.Type)
            {
                var context = message.To<UserContextChangedMessage>().AuthenticationContext;

                if (context == null) //user signed out.
                {
                    // A new instance leaves every flag false and the role list empty, dropping
                    // everything the previous user was granted.
                    return new FeaturePermissionSetState();
                }

                // Combines only the "Administrators" and "ProjectAdministrator" roles. The
                // "SuperUser" role feeds IsSuperuser alone and grants none of the derived flags.
                bool isSuperuserOrProjectAdmin = context.UserHasRole("Administrators") || context.UserHasRole("ProjectAdministrator");

                // The flags are written onto the input instance, which is then returned, so the
                // caller gets the same object back rather than a copy.
                input.IsTCUser = context.IsTCUser();
                input.IsSuperuser = context.UserHasRole("SuperUser");
                input.IsServiceProvider = context.UserHasRole("ServiceProvider");
                input.IsProjectOwner = context.UserHasRole("ProjectOwner");
                input.HasCoreMaskingRole = context.UserHasRole("Core Mask Editor") || isSuperuserOrProjectAdmin;
                input.HasBoxMaskingRole = context.UserHasRole("Box Mask Editor") || isSuperuserOrProjectAdmin;
                input.HasDepthEditingRole = context.UserHasRole("Depth Editor") || isSuperuserOrProjectAdmin;
                input.HasMaskingQAQCRole = context.UserHasRole("Editing QAQC Controller") || isSuperuserOrProjectAdmin;
                // From here on, each flag depends on its single role only, with no administrator
                // override.
                input.HasSpectralGeologyRole = context.UserHasRole("Class Editor");
                input.HasCoreLoggingRole = context.UserHasRole("Line Annotator");
                input.HasIntervalReportCreatorRole = context.UserHasRole("Interval Report Manager");
                input.HasWorkspaceRole = context.UserHasRole("Workspace Editor");
                input.HasManageWebShareRole = context.UserHasRole("Share Manager");
                input.HasMineralColourEditorRole = context.UserHasRole("Mineral Colour Editor");
                input.HasICDataImporterRole = context.UserHasRole("MitaTix Data Importer");
                input.HasProcessAllocatorRole = context.UserHasRole("Processing Allocator");
                input.HasMineralManagerRole = context.UserHasRole("Mineral Manager");
                input.HasDownloaderRole = context.UserHasRole("Downloader");
                // Depth editing is not part of this check. A user holding only "Depth Editor" gets
                // HasDepthEditingRole true but HasReportableRequests false. A user holding only
                // "Box Mask Editor" gets both true.
                input.HasReportableRequests = input.HasCoreMaskingRole || input.HasBoxMaskingRole || input.HasMaskingQAQCRole || isSuperuserOrProjectAdmin;
                input.FeatureUserRoles = context.FeatureUserRoles();

                return input;
            }

            return input;
        }
    }
}
