/*
 * Four masking permission flags, split by box or core mask and by plain or QAQC editing.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class ProjectPermissions
    {
        public bool CanEditBoxMask { get; set; }

        public bool CanEditQAQCBoxMask { get; set; }

        public bool CanEditCoreMask { get; set; }

        public bool CanEditQAQCCoreMask { get; set; }
    }
}
