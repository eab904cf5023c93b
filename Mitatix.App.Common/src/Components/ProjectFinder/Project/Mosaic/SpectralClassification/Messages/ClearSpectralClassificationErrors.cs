/*
 * Message identified by its Type constant that carries only a borehole id, exposed through
 * IBoreholeSpecific, and no other payload.
 */
using System.Net.Http;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages
{
    public class ClearSpectralClassificationErrors : Message, IBoreholeSpecific
    {
        public const string Type = @"ClearSpectralClassificationErrors";

        public ClearSpectralClassificationErrors(string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
        }
        public string BoreholeId { get; }
    }
}
