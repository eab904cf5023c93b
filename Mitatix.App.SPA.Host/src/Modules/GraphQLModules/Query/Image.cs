/*
 * Model of one image with its id, source, name and initial display order.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class Image
    {
        public int Id { get; set; }

        public string Source { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }
    }
}
