namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Common
{
    /// <summary>
    /// Plain coordinate pair shared by the query and mutation types.
    /// </summary>
    public class Point
    {
        /// <summary>
        /// The X co-ordinate.
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// The Y co-ordinate.
        /// </summary>
        public double Y { get; set; }
    }
}
