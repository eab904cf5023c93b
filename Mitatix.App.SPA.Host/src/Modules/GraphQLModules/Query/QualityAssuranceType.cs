/*
 * Maps QualityAssurance onto the GraphQL "qualityAssurance" type, exposing all five properties.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class QualityAssuranceType : ObjectGraphType<QualityAssurance>
    {
        public QualityAssuranceType()
        {
            this.Name = "qualityAssurance";
            this.Description = "The quality status of the mask.";

            // PassQAQC, Completed and Rejected are bool? in the model. Each is given an explicit
            // BooleanGraphType so a null from the model can be returned.
            this.Field(x => x.PassQAQC, type: typeof(BooleanGraphType))
                .Name("passQAQC")
                .Description("Did the mask pass QAQC.");

            // Edited has no explicit type and is inferred from a plain bool, so it is never null.
            this.Field(x => x.Edited)
                .Name("edited")
                .Description("Was the mask edited before by a user.");

            this.Field(x => x.Completed, type: typeof(BooleanGraphType))
                .Name("completed")
                .Description("Has core masking been completed by a contractor.");

            this.Field(x => x.Rejected, type: typeof(BooleanGraphType))
                .Name("rejected")
                .Description("Is the mask rejected.");

            this.Field(x => x.RejectReason, type: typeof(StringGraphType))
                .Name("rejectReason")
                .Description("The reason why the previous edit was rejected.");
        }
    }
}
