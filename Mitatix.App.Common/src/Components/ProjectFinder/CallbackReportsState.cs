using System;
using Mitatix.App.Common.General;

namespace Mitatix.App.Common.Components.ProjectFinder
{
    /// <summary>
    /// The callback each report instance uses to open one of its series as a new report, keyed by
    /// the report's instance id.
    /// </summary>
    public class CallbackReportsState
    {
        public SafeDictionary<string, Action<string>> Instances { get; } = new SafeDictionary<string, Action<string>>();
    }
}
