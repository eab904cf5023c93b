/*
 * Declares the GraphQL input and output shapes for the overrideBox and logEvent mutations.
 * OverrideInputType is the required override argument of overrideBox. It nests MaskInputType for
 * the box and core masks, and each of those nests QualityAssuranceInputType, so quality flags can
 * be sent for either mask or both. TelemetricEventInputType, with its list of
 * TelemetricPropertyType entries, is the logEvent argument. OverrideOutputType and
 * LogEventOutputType describe what those two mutations return: success, exception, status and
 * status text.
 */
using GraphQL.Types;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Mutation
{
    public class OverrideInputType : InputObjectGraphType<OverrideInput>
    {
        public OverrideInputType()
        {
            // Name is the schema type name that clients write in their variable declarations, so
            // changing it changes the public contract.
            Name = "overrideInput";
            Description = "The override type.";
            // Both masks are optional, so a request may carry a mutator for only one mask and
            // leave the other property null.
            Field<MaskInput>(x => x.BoxMask, nullable: true, type: typeof(MaskInputType))
                .Name("boxMask")
                .Description("The box mask mutator.");

            // Uses the same MaskInputType as boxMask, so the core mask accepts exactly the same
            // quality assurance input as the box mask.
            Field<MaskInput>(x => x.CoreMask, nullable: true, type: typeof(MaskInputType))
                .Name("coreMask")
                .Description("The core mask mutator.");
        }
    }

    /// <summary>
    /// A mask mutator must include qualityAssurance. That field is wrapped in NonNullGraphType, so
    /// a boxMask or coreMask object without it fails schema validation before any resolver runs.
    /// </summary>
    public class MaskInputType : InputObjectGraphType<MaskInput>
    {
        public MaskInputType()
        {
            Name = "maskInput";
            Description = "The mutator type of the mask.";

            // Add quality assurance
            Field<QualityAssuranceInput>(x => x.QualityAssurance, nullable: false, type: typeof(NonNullGraphType<QualityAssuranceInputType>))
                .Name("qualityAssurance")
                .Description("The quality assurance of the mask.");
        }
    }

    public class QualityAssuranceInputType : InputObjectGraphType<QualityAssuranceInput>
    {
        public QualityAssuranceInputType()
        {
            Name = "qualityAssuranceInput";
            Description = "The quality status of the mask.";

            // Each flag is a bool? exposed as a plain BooleanGraphType, so a client can send only
            // the flags it means to set, and the others stay null.
            Field<bool?>(x => x.PassQAQC, nullable: true, type: typeof(BooleanGraphType))
                .Name("passQAQC")
                .Description("Did the mask pass QAQC?");

            Field<bool?>(x => x.Complete, nullable: true, type: typeof(BooleanGraphType))
                .Name("complete")
                .Description("Is the masking process completed and ready to b qaqced?");
            
            Field<bool?>(x => x.Reject, nullable: true,type: typeof(BooleanGraphType))
                .Name("reject")
                .Description("Is the masking quality not up to standard?");
            
            // rejectReason is optional text, and the schema does not tie it to reject: either one
            // can be sent without the other.
            Field<string>(x => x.RejectReason,nullable: true, type: typeof(StringGraphType))
                .Name("rejectReason")
                .Description("The reason why the mask was rejected.");
        }
    }

    /// <summary>
    /// Only success, exception, status and statusText are declared as fields, so StackTrace on
    /// OverrideOutput cannot be selected by clients.
    /// </summary>
    public class OverrideOutputType : ObjectGraphType<OverrideOutput>
    {
        public OverrideOutputType()
        {
            Name = "overrideOutput";
            Description = "The output of the override mutation.";

            Field<bool>(x => x.Success, type: typeof(BooleanGraphType))
                .Name("success")
                .Description("Did the override succeed?");

            Field<string>(x => x.Exception,nullable:true, type: typeof(StringGraphType))
                .Name("exception")
                .Description("If unsuccessful, this was the exception");

            Field<int>(x => x.Status, nullable: true, type: typeof(IntGraphType))
                .Name("status")
                .Description("The return status from, the server");

            Field<string>(x => x.StatusText, nullable:true,type: typeof(StringGraphType))
                .Name("statusText")
                .Description("The status text");
        }
    }

    public class TelemetricEventInputType : InputObjectGraphType<TelemetricEventInput>
    {
        public TelemetricEventInputType()
        {
            Name = "telemetricEventInput";
            Description = "A telemetric event object.";

            // name has no NonNullGraphType wrapper, so the schema accepts an event without a name.
            Field<string>(x => x.Name, type: typeof(StringGraphType))
                .Name("name")
                .Description("The name of the event.");

            // properties is an optional list of telemetricProperty objects, so an event with no
            // properties can leave it out.
            Field<System.Collections.Generic.List<TelemetricProperty>>(x => x.Properties, nullable:true ,type: typeof(ListGraphType<TelemetricPropertyType>))
                .Name("properties")
                .Description("Properties of the event.");
        }
    }

    public class TelemetricPropertyType : InputObjectGraphType<TelemetricProperty>
    {
        public TelemetricPropertyType()
        {
            Name = "telemetricProperty";
            Description = "A property of a telemetric event.";
            Field<string>(x => x.Key, type: typeof(StringGraphType))
                .Name("key")
                .Description("The key or name of the property.");
           
            Field<object>(x => x.Value, type: typeof(StringGraphType))
                .Name("value")
                .Description("The value of the property. The value can be either a string or a number");
        }
    }

    /// <summary>
    /// GraphQL type names must be unique within a schema, so this type has its own name even though
    /// its fields match overrideOutput.
    /// </summary>
    public class LogEventOutputType : ObjectGraphType<LogEventOutput>
    {
        public LogEventOutputType()
        {
            Name = "logEventOutput";
            Description = "The output of the override mutation.";

            Field<bool>(x => x.Success, type: typeof(BooleanGraphType))
                .Name("success")
                .Description("Did the override succeed?");

            Field<string>(x => x.Exception, nullable: true, type: typeof(StringGraphType))
                .Name("exception")
                .Description("If unsuccessful, this was the exception");

            Field<int>(x => x.Status, nullable: true, type: typeof(IntGraphType))
                .Name("status")
                .Description("The return status from, the server");

            Field<string>(x => x.StatusText, nullable: true, type: typeof(StringGraphType))
                .Name("statusText")
                .Description("The status text");
        }
    }
}
