/*
 * Tags a message with the identifier of the borehole it concerns.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public interface IBoreholeSpecific
    {
        string BoreholeId { get; }
    }
}
