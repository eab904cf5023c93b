/*
 * Quality-assurance status of a mask. Three flags are nullable so they can be left unset, while
 * Edited always has a value.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    public class QualityAssurance
    {
        public bool? PassQAQC { get; set; }

        public bool? Completed { get; set; }

        public bool Edited { get; set; }

        public bool? Rejected { get; set; }

        public string RejectReason { get; set; }
    }
}
