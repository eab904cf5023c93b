/*
 * Defines the GraphQL "box" object over the Box model. The three id fields are read straight from
 * Box properties. Sensors, lock, transform and projectPermissions are each computed by an injected
 * resolver that receives the parent Box as its source. Every field is declared nullable, so a
 * missing value comes back as null.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using GraphQL;
    using GraphQL.Types;
    using Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers;

    public class BoxType : ObjectGraphType<Box>
    {
        /// <summary>
        /// Each resolver is typed on ResolveFieldContext&lt;Box&gt;. The untyped context from
        /// ResolveAsync is wrapped in that type so the resolver can read context.Source as a Box,
        /// as TransformResolver does with box.Id.
        /// </summary>
        public BoxType(
            IResolver<ResolveFieldContext<Box>, Task<Lock>> lockResolver,
            IResolver<ResolveFieldContext<Box>, Task<Transform>> transformResolver,
            IResolver<ResolveFieldContext<Box>, Task<IEnumerable<Sensor>>> sensorArrayResolver,
            IResolver<ResolveFieldContext<Box>, Task<ProjectPermissions>> projectPermissionsResolver)
        {
            this.Name = "box";
            this.Description = "The box.";

            this.Field(x => x.Id, nullable: true)
                .Name("id")
                .Description("The Id of the box.");

            this.Field(x => x.BoreholeId, nullable: true)
                .Name("boreholeId")
                .Description("The box's borehole Id.");

            this.Field(x => x.ProjectId, nullable: true)
                .Name("projectId")
                .Description("The box's project Id.");

            // ResolveAsync replaces the default property getter, so whatever Box.Sensors holds is
            // ignored for this field. The same holds for lock, transform and projectPermissions
            // below.
            this.Field(x => x.Sensors, nullable: true, type: typeof(ListGraphType<SensorType>))
                .Name("sensors")
                .Description("Array of available sensor data for the box.")
                .ResolveAsync(context => sensorArrayResolver.Resolve(new ResolveFieldContext<Box>(context)));

            this.Field(x => x.Lock, nullable: true, type: typeof(LockType))
                .Name("lock")
                .Description("The lock to the box, only the owner of the lock may edit the box.")
                .ResolveAsync(context => lockResolver.Resolve(new ResolveFieldContext<Box>(context)));

            this.Field(x => x.Transform, nullable: true, type: typeof(TransformType))
                .Name("transform")
                .Description("The transform that should be applied to the box images.")
                .ResolveAsync(context => transformResolver.Resolve(new ResolveFieldContext<Box>(context)));

            this.Field(x => x.ProjectPermissions, nullable: true, type: typeof(ProjectPermissionsType))
                .Name("projectPermissions")
                .Description("The user's masking permissions")
                .ResolveAsync(context => projectPermissionsResolver.Resolve(new ResolveFieldContext<Box>(context)));
        }
    }
}
