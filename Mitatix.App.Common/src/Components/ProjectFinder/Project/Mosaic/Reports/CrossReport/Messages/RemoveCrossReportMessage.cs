/*
 * Message naming a cross report by UniqueId for removal from a borehole; BoreholeId satisfies
 * IBoreholeSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages
{
    public class RemoveCrossReportMessage : Message, IBoreholeSpecific
    {
        public const string Type = nameof(RemoveCrossReportMessage);

        /// <summary>
        /// Takes the report id first, then the borehole id; both are strings, so swapped arguments
        /// still compile.
        /// </summary>
        public RemoveCrossReportMessage(string uniqueId, string boreholeId) : base(Type)
        {
            UniqueId = uniqueId;
            BoreholeId = boreholeId;
        }

        public string UniqueId { get; }

        public string BoreholeId { get; }
    }
}
