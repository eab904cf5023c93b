/*
 * Message announcing that an image product fetch has begun for one borehole, identified by the id
 * passed to the constructor.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchImageProductsStarted : Message, IBoreholeSpecific
    {
        public const string Type = "FetchImageProductsStarted";

        public FetchImageProductsStarted(string boreholeId)
            : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
