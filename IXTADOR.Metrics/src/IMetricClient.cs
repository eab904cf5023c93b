/*
 * Metrics client contract: start it with a key, then open timed dependency metrics.
 */
using System;

namespace IXTADOR.Metrics
{
    public interface IMetricClient
    {
        String GroupingId { get; set; }
        void Start(string metricKey);
        IDependencyMetric StartDependency(string eventName);
    }
}
