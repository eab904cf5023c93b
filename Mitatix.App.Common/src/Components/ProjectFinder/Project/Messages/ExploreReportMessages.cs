/*
 * Messages for exploring reports within a project: a pair that turns report exploration for one
 * borehole on and off, and a third that picks out one item by a further UniqueId. All carry the
 * project id to satisfy IProjectSpecific, and every value is set once in a constructor.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class ExploreReportsForBoreholeMessage : Message, IProjectSpecific
    {
        public const string Type = "ExploreReportsForBoreholeMessage";
        public string ProjectId { get; private set; }
        public string BoreholeId { get; private set; }

        public ExploreReportsForBoreholeMessage(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    /// <summary>
    /// Takes the same project and borehole ids as its counterpart above.
    /// </summary>
    public class UnExploreReportsForBoreholeMessage : Message, IProjectSpecific
    {
        public const string Type = "UnExploreReportsForBoreholeMessage";
        public string ProjectId { get; private set; }
        public string BoreholeId { get; private set; }

        public UnExploreReportsForBoreholeMessage(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }

    public class ExploreSpecificReportMessage : Message, IProjectSpecific
    {
        public const string Type = "ExploreSpecificReportMessage";
        public string ProjectId { get; private set; }
        public string BoreholeId { get; private set; }
        /// <summary>
        /// A third identifier beyond project and borehole, stored as given with no check against
        /// the other two.
        /// </summary>
        public string UniqueId { get; private set; }

        public ExploreSpecificReportMessage(string projectId, string boreholeId, string uniqueId) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            UniqueId = uniqueId;
        }
    }
}
