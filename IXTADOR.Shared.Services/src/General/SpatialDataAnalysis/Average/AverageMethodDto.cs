/*
 * Carries the settings of an averaging method as plain data that can be passed around without the
 * method itself.
 */
using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average
{
    public class AverageMethodDto : IAverageMethod
    {
        public string Name { get; set; }
        public bool RequiresMovingAverageWindowSize { get; set; }
        public int MovingAverageWindowSize { get; set; }
        public bool RequiresAlphaValue { get; set; }
        public double AlphaValue { get; set; }
        public double Interval { get; set; }
        
        public List<KeyValuePair<double, double>> Average(IEnumerable<KeyValuePair<double, double>> items)
        {
            return new List<KeyValuePair<double, double>>();
        }

        /// <summary>
        /// Copies the six settings into a new instance, so later changes to the source do not reach
        /// the copy. A null argument throws NullReferenceException at the first property read.
        /// </summary>
        public static AverageMethodDto Convert(IAverageMethod averageMethod)
        {
            return new AverageMethodDto
            {
                Name = averageMethod.Name,
                RequiresMovingAverageWindowSize = averageMethod.RequiresMovingAverageWindowSize,
                MovingAverageWindowSize = averageMethod.MovingAverageWindowSize,
                RequiresAlphaValue = averageMethod.RequiresAlphaValue,
                AlphaValue = averageMethod.AlphaValue,
                Interval = averageMethod.Interval
            };
        }
    }
}
