/*
 * A client that records nothing: Start ignores the key, and StartDependency returns a new metric
 * whose members do nothing.
 */
using System;
using System.Collections.Generic;

namespace IXTADOR.Metrics
{
    internal class NoOpClient : IMetricClient
    {
        public string GroupingId { get; set; }
        public void Start(string metricKey)
        {
        }

        public IDependencyMetric StartDependency(string eventName)
        {
            return new NoOpDependencyMetric();
        }

        internal class NoOpDependencyMetric : IDependencyMetric
        {
            /// <summary>
            /// Always a zero span, whatever Finish or Fail calls were made.
            /// </summary>
            public TimeSpan Duration { get { return new TimeSpan(); } }
            public string Name { get { return String.Empty; } }
            /// <summary>
            /// Returns null rather than an empty dictionary, so callers reading Properties must
            /// handle null.
            /// </summary>
            public Dictionary<string, object> Properties { get { return null; } }
            public void AddProperty(string name, object value)
            {
            }

            public void Fail(string errorMessage)
            {
            }

            public void Finish()
            {
            }

            public void Rename(string newName)
            {
            }
        }
    }
}
