/*
 * Box image transform model; its only part is a rotation angle.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class Rotation
    {
        public double Angle { get; set; }
    }

    public class Transform
    {
        public Rotation Rotation { get; set; }
    }
}
