/*
 * Chains report formatters: Process passes the input through each registered formatter in
 * registration order, feeding each one the previous output; with none registered, the input comes
 * back unchanged.
 */
using System.Collections.Generic;

namespace Mitatix.App.Common.Services.Report
{
    public class ReportFormatterPipeLine
    {
        private readonly List<IReportFormatter> _registeredFormatters;

        public ReportFormatterPipeLine()
        {
            _registeredFormatters = new List<IReportFormatter>();
        }

        public  void RegisterFormatter(IReportFormatter reportFomatter)
        {
            _registeredFormatters.Add(reportFomatter);
        }

        public string Process(string input)
        {
            var toProcess = input;
            foreach (var registeredFormatter in _registeredFormatters)
            {
                toProcess = registeredFormatter.Execute(toProcess);
            }

            return toProcess;
        }
    }
}
