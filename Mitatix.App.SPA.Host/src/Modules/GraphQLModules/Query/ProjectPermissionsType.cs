/*
 * Maps ProjectPermissions onto the GraphQL "projectPermissions" type, exposing each of its four
 * boolean flags under a camel-cased name.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class ProjectPermissionsType : ObjectGraphType<ProjectPermissions>
    {
        public ProjectPermissionsType()
        {
            this.Name = "projectPermissions";
            this.Description = "Masking permissions for the current user and project.";

            // Each flag is given an explicit BooleanGraphType. The model holds plain bool, so a
            // permissions object that is created but never set reports false for every flag.
            this.Field(x => x.CanEditBoxMask, type: typeof(BooleanGraphType))
                .Name("canEditBoxMask")
                .Description("Whether the user can edit box masks.");

            this.Field(x => x.CanEditQAQCBoxMask, type: typeof(BooleanGraphType))
                .Name("canEditQAQCBoxMask")
                .Description("Whether the user can edit QAQC box masks.");

            this.Field(x => x.CanEditCoreMask, type: typeof(BooleanGraphType))
                .Name("canEditCoreMask")
                .Description("Whether the user can edit core masks.");

            this.Field(x => x.CanEditQAQCCoreMask, type: typeof(BooleanGraphType))
                .Name("canEditQAQCCoreMask")
                .Description("Whether the user can edit QAQC core masks.");
        }
    }
}
