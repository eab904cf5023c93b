/*
 * Message carrying the fetched image product hierarchy for one borehole, wrapped in Cachable,
 * together with a timestamp supplied by the caller.
 */
using System;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    public class FetchImageProductsSuccess : Message, IBoreholeSpecific
    {
        public const string Type = "FetchImageProductsSuccess";

        public FetchImageProductsSuccess(string boreholeId, Cachable<ImageProductHierarchy> products, DateTime now) : base(Type)
        {
            Products = products;
            BoreholeId = boreholeId;
            // The time is taken from the caller rather than read from the clock here.
            AtTime = now;
        }

        public string BoreholeId { get; }

        public DateTime AtTime { get; }

        public Cachable<ImageProductHierarchy> Products { get; }
    }
}
