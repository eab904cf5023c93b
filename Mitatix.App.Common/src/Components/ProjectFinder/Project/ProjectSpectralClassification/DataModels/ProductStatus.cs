/*
 * Holds classification product statuses and spectral classification locks, and answers whether one
 * product is out of date.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Locks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels
{
    public class ProductStatus
    {
        public List<ClassificationProductStatus> Products { get; set; }

        public List<ISpectralClassificationLockData> Locks { get; set; }
    }

    public static class ProductStatusExtensions
    {
        /// <summary>
        /// Returns the IsOutOfDate flag of the first product whose classification group, sensor and
        /// borehole all match. When no product matches it returns null, so callers get three
        /// outcomes: true, false or unknown.
        /// </summary>
        public static bool? IsOutOfDate(this ProductStatus productStatus, string boreholeId, Sensor sensor,
            ClassificationGroup classificationGroup)
        {
            return productStatus.Products.FirstOrDefault(
                x =>
                    x.ClassificationGroup == classificationGroup && x.SensorId == sensor &&
                    x.BoreholeId == boreholeId)
                ?.IsOutOfDate;
        }
    }
}
