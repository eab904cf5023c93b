/*
 * An immutable message dispatched before the borehole details requests begin; it names only the
 * borehole whose fetch has started.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchBoreholeDetailsStarted : Message, IBoreholeSpecific
    {
        public const string Type = "FetchBoreholeDetailsStarted";
        public FetchBoreholeDetailsStarted(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }

        public string BoreholeId { get; }
    }
}
