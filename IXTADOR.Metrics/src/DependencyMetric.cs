/*
 * Times one dependency call and collects its properties. The constructor reads the clock for the
 * start. Finish or Fail reads it again, adds Duration and ActualTime, and hands the metric to the
 * callback. For each key, the first value added is kept.
 */
using System;
using System.Collections.Generic;

namespace IXTADOR.Metrics
{
    public class DependencyMetric : IDependencyMetric
    {
        private readonly Action<IDependencyMetric> callback;
        private readonly IClock clock;
        private readonly DateTime startTime;

        private DateTime endTime;
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public string Name { get; private set; }
        /// <summary>
        /// Until Finish or Fail runs, endTime is the default DateTime, so this span is large and
        /// negative.
        /// </summary>
        public TimeSpan Duration { get { return this.endTime - this.startTime; } }
        public Dictionary<string, object> Properties { get { return this.properties;} }

        public DependencyMetric(String name, Action<IDependencyMetric> finishCallback, IClock clock)
        {
            this.Name = name;
            this.callback = finishCallback;
            this.clock = clock;
            this.startTime = clock.CurrentTime;
        }

        public void AddProperty(String name, Object value)
        {
            if (!this.properties.ContainsKey(name))
            {
                this.properties.Add(name, value);
            }
        }

        public void Finish()
        {
            this.End();
        }

        public void Fail(String errorMessage)
        {
            // Added before End so the callback already sees the message.
            this.AddProperty("ErrorMessage", errorMessage);
            this.End();
        }

        private void End()
        {
            this.endTime = this.clock.CurrentTime;
            // Stored as seconds in a double: a start at 12:00:00 and an end at 12:00:02.5 give
            // 2.5. A second End moves endTime, but these keys keep their first values.
            this.AddProperty("Duration", this.Duration.TotalSeconds);
            this.AddProperty("ActualTime", this.endTime);
            this.callback(this);
        }

        public void Rename(String newName)
        {
            this.Name = newName;
        }

    }
}
