/*
 * Contract for a timed dependency measurement that gathers named properties and ends through
 * Finish or Fail.
 */
using System;
using System.Collections.Generic;

namespace IXTADOR.Metrics
{
    public interface IDependencyMetric
    {
        String Name { get; }
        TimeSpan Duration { get; }
        void AddProperty(String name, Object value);

        Dictionary<string, object> Properties { get; }
        void Finish();
        void Fail(string errorMessage);
        void Rename(string newName);
    }
}
