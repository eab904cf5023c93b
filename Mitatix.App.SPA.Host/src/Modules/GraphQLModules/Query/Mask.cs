/*
 * Model pairing a mask image with its quality-assurance status.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class Mask
    {
        public Image Image { get; set; }

        public QualityAssurance QualityAssurance { get; set; }
    }
}
