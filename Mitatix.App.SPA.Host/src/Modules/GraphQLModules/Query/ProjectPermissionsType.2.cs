/*
 * Exposes four edit flags that tell the client which parts of the current box the current user may
 * change: the box mask, the core mask, and the QAQC state of each. Every flag uses a plain
 * BooleanGraphType, so the schema marks none of them as non-null.
 */
using GraphQL.Types;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class ProjectPermissionsType : ObjectGraphType<ProjectPermissions> 
    {
        public ProjectPermissionsType()
        {
            Name = "projectPermissionsType"; Description = "The permissions that the current have for the current box";
            Field<bool>(x => x.CanEditBoxMask, type: typeof(BooleanGraphType)).Name("canEditBoxMask").Description("Can the current user edit box mask");
            Field<bool>(x => x.CanEditCoreMask, type: typeof(BooleanGraphType)).Name("canEditCoreMask").Description("Can the current user edit core mask");
            Field<bool>(x => x.CanEditQAQCBoxMask, type: typeof(BooleanGraphType)).Name("canEditQAQCBoxMask").Description("Can the current user edit box mask's qaqc state");
            Field<bool>(x => x.CanEditQAQCCoreMask, type: typeof(BooleanGraphType)).Name("canEditQAQCCoreMask").Description("Can the current user edit core mask's qaqc state");
        }
    }
}
