/*
 * Maps Lock onto the GraphQL "lock" type.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Query
{
    using GraphQL.Types;

    public class LockType : ObjectGraphType<Lock>
    {
        public LockType()
        {
            this.Name = "lock";
            this.Description = "The lock for the box.";

            // Both fields use an explicit nullable StringGraphType, so null values pass through to
            // the client. Expires is returned as the stored text and is not parsed as a time.
            this.Field(x => x.Owner, nullable: true, type: typeof(StringGraphType))
                .Name("owner")
                .Description("The person who owns the lock for box for the duration, if null then you own the lock.");

            this.Field(x => x.Expires, nullable: true, type: typeof(StringGraphType))
                .Name("expires")
                .Description("The time when the lock will be released.");
        }
    }
}
