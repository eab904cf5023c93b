/*
 * Fits a best-fit line to band data through the LinearRegression helpers and applies that fit back
 * to the same arrays. The dataset type decides which fit routine runs and which arrays take part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXTADOR.Shared.Services.General.Maths;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes.Builders
{
    public class BandBestFitGraphTypeBuilder : GraphTypeBuilder
    {
        public override void Build(IEnumerable<double[][]> arrays, RenderableSeriesDataSetType inputType)
        {
            switch (inputType)
            {
                // XyData and CT share the multi-band path, XyzData and CB the single-band path,
                // and any other type throws.
                case RenderableSeriesDataSetType.XyData:
                case RenderableSeriesDataSetType.CT:
                    BuildBandCorrelationForXyData(arrays);
                    break;
                case RenderableSeriesDataSetType.XyzData:
                case RenderableSeriesDataSetType.CB:
                    BuildBandCorrelationForXyzData(arrays);
                    break;
                default:
                    throw new InvalidOperationException("Unknown dataset type.");
            }
        }

        private void BuildBandCorrelationForXyzData(IEnumerable<double[][]> arrays)
        {
            // Only the first array is fitted, even if more are passed; First throws on an empty
            // sequence.
            var inputBand = arrays.First();

            LinearRegressionResult regressionResult = LinearRegression.CalculateBestFitForXyzData(inputBand);
            LinearRegression.ApplyBestFit(inputBand, regressionResult);
        }

        private void BuildBandCorrelationForXyData(IEnumerable<double[][]> arrays)
        {
            // All arrays are put into one list so the fit and its application work on the same
            // bands.
            var secondaryBands = arrays.ToList();

            LinearRegressionResult regressionResult = LinearRegression.CalculateBestFitForXyData(secondaryBands);
            LinearRegression.ApplyBestFit(secondaryBands, regressionResult);
        }
    }
}
