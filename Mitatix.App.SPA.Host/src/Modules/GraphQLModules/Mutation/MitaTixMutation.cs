using GraphQL;
using GraphQL.Types;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Mutation
{
    /// <summary>
    /// Root object behind the mutation type; its private members are never read by the shown
    /// resolvers, which take their values from the field arguments.
    /// </summary>
    public class MitaTixMutationRoot
    {
        private OverrideInput Override { get; set; }

        private BoxMaskTemplate BoxMask { get; set; }

        private TelemetricEventInput TelemetricEvent { get; set; }

        private string BoxId { get; set; }
        
        private int SensorId { get; set; }
        
        private int ProductId { get; set; }
       
        private string ProjectId { get; set; }
    }

    /// <summary>
    /// Either part may be left out, so one call can change the box mask, the core mask, or both.
    /// </summary>
    public class OverrideInput
    {
        /// <summary>
        /// The mask mutator.
        /// </summary>
        public MaskInput BoxMask { get; set; }

        /// <summary>
        /// The mask mutator
        /// </summary>
        public MaskInput CoreMask { get; set; }
    }

    public class MaskInput
    {
        /// <summary>
        /// The quality assurance mutator of the mask object.
        /// </summary>
        public QualityAssuranceInput QualityAssurance { get; set; }
    }

    /// <summary>
    /// All flags are nullable so a caller can send only the ones it wants to change; null means the
    /// value was not supplied, which is not the same as false.
    /// </summary>
    public class QualityAssuranceInput
    {
        /// <summary>
        /// Did the mask pass QAQC?
        /// </summary>
        public bool? PassQAQC { get; set; }

        /// <summary>
        /// Is the masking process completed and ready to b qaqced?
        /// </summary>
        public bool? Complete { get; set; }

        /// <summary>
        /// Is the masking quality not up to standard?
        /// </summary>
        public bool? Reject { get; set; }

        /// <summary>
        /// The reason why the mask was rejected.
        /// </summary>
        public string RejectReason { get; set; }
    }

    /// <summary>
    /// Properties may be omitted, which leaves the list null rather than empty.
    /// </summary>
    public class TelemetricEventInput
    {
        /// <summary>
        /// The name of the event.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Properties of the event.
        /// </summary>
        public List<TelemetricProperty> Properties { get; set; }
    }

    public class TelemetricProperty
    {
        /// <summary>
        /// The key or name of the property.
        /// </summary>
        public string Key { get; set; }
        
       
        /// <summary>
        /// The value of the property. The value can be either a string or a number.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// Success or failure travels in this object rather than as a GraphQL error, so clients must
    /// check Success.
    /// </summary>
    public class OverrideOutput
    {
        /// <summary>
        /// Did the override succeed?
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// If unsuccessful, this was the exception
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// The status text
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// The return status from, the server
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// The stacktrace if there is any.
        /// </summary>
        public string StackTrace { get; set; }
    }

    /// <summary>
    /// Same shape as OverrideOutput but without the stack trace.
    /// </summary>
    public class SaveTemplateOutput
    {
        /// <summary>
        /// Did the override succeed?
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// If unsuccessful, this was the exception
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// The status text
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// The return status from, the server
        /// </summary>
        public int Status { get; set; }
    }

    public class LogEventOutput
    {
        /// <summary>
        /// Did the log operation succeed?
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// If unsuccessful, this was the exception
        /// </summary>
        public string Exception { get; set; }

        /// <summary>
        /// The status text
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// The return status from, the server
        /// </summary>
        public int Status { get; set; }
    }

    /// <summary>
    /// Each mutation field hands its context straight to an injected resolver, so all argument
    /// handling happens in the resolvers.
    /// </summary>
    public class MitaTixMutation : ObjectGraphType<MitaTixMutationRoot>
    {
        public MitaTixMutation(
            IResolver<ResolveFieldContext<MitaTixMutationRoot>, Task<OverrideOutput>> sensorResolver,
            IResolver<ResolveFieldContext<MitaTixMutationRoot>, Task<SaveTemplateOutput>> saveTemplateResolver,
            IResolver<ResolveFieldContext<MitaTixMutationRoot>, Task<LogEventOutput>> logTelemetricEventResolver)
        {
            // Every argument is non-null, so a request missing any of them is refused before the
            // resolver runs.
            this.Field<OverrideOutputType, OverrideOutput>("overrideBox")
                .Description("override a part of the mask's sensor")
                .Arguments(new QueryArguments(new QueryArgument<NonNullGraphType<OverrideInputType>>() { Name = "override" },
                                              new QueryArgument<NonNullGraphType<StringGraphType>>() { Name = "boxId" },
                                              new QueryArgument<NonNullGraphType<IntGraphType>>() { Name = "sensorId" },
                                              new QueryArgument<NonNullGraphType<IntGraphType>>() { Name = "productId" }))
                .ResolveAsync(context => sensorResolver.Resolve(new ResolveFieldContext<MitaTixMutationRoot>(context)));

            // The boreholeId and projectId arguments are required even though the template itself
            // only carries geometry.
            this.Field<SaveTemplateOutputType, SaveTemplateOutput>("saveTemplate")
                .Description("Saves a template of the box to be used in other boxes of the same project.")
                .Arguments(new QueryArguments(
                    new QueryArgument<NonNullGraphType<SaveTemplateType>>() { Name = "boxMask" },
                    new QueryArgument<NonNullGraphType<IntGraphType>>() { Name = "sensorId" },
                    new QueryArgument<NonNullGraphType<StringGraphType>>() { Name = "boxId" },
                    new QueryArgument<NonNullGraphType<StringGraphType>>() { Name = "boreholeId" },
                    new QueryArgument<NonNullGraphType<StringGraphType>>() { Name = "projectId" }))
                .ResolveAsync(context => saveTemplateResolver.Resolve(new ResolveFieldContext<MitaTixMutationRoot>(context)));

            // The event and box id are both mandatory, so events cannot be logged without a box.
            this.Field<LogEventOutputType, LogEventOutput>("logEvent")
                .Description("Log a telemetry event for analytical use.")
                .Arguments(new QueryArguments(new QueryArgument<NonNullGraphType<TelemetricEventInputType>>() { Name = "telemetricEvent" },
                                              new QueryArgument<NonNullGraphType<StringGraphType>>() { Name = "boxId" }))
                .ResolveAsync(context => logTelemetricEventResolver.Resolve(new ResolveFieldContext<MitaTixMutationRoot>(context)));
        }
    }
}
