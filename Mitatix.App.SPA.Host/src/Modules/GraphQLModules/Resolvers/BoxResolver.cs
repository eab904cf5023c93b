/*
 * Resolves a Box field from its id argument. It looks up the borehole state for that box, then the
 * project state for that borehole, and returns the three ids together. A lookup that finds nothing
 * leaves the later ids null instead of failing.
 */
namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers
{
    using Boxes = Mitatix.App.SPA.Host.Modules.GraphQLModules.Query;
    using AppCommon = Mitatix.App.Common;
    using System.Threading.Tasks;
    using GraphQL;

    public class BoxResolver : IResolver<ResolveFieldContext<Boxes.MitaTixRoot>, Task<Boxes.Box>>
    {
        private readonly AppCommon::Services.WebApp.IBoreholeResolver _boreholeResolver;
        private readonly AppCommon::Services.WebApp.IProjectResolver _projectResolver;

        #region Constructors

        public BoxResolver(AppCommon::Services.WebApp.IBoreholeResolver boreholeResolver, AppCommon::Services.WebApp.IProjectResolver projectResolver)
        {
            _boreholeResolver = boreholeResolver;
            _projectResolver = projectResolver;
        }

        #endregion

        #region Methods

        #region Resolve

        public async Task<Boxes.Box> Resolve(ResolveFieldContext<Boxes.MitaTixRoot> context)
        {
            try
            {
                // The argument is cast to string, so a non-string value throws, and the catch
                // below turns that into a null box.
                var id = (string)context.Arguments["id"].Value;
                var boreholeId = GetBoreholeId(id);
                var projectId = GetProjectId(boreholeId);

                return new Boxes.Box
                {
                    Id = id,
                    BoreholeId = boreholeId,
                    ProjectId = projectId
                };
            }
            catch (System.Exception)
            {
                // Any exception from reading the argument or from either lookup yields null rather
                // than an error, so the field resolves to null.
                return null;
            }
        }

        #endregion

        private string GetBoreholeId(string boxId)
        {
            var borehole = _boreholeResolver.GetBoreholeStateForBoxId(boxId);
            return borehole?._id;
        }

        private string GetProjectId(/* Can be null. */ string boreholeId)
        {
            // A box with no known borehole skips the project lookup and gets a null ProjectId.
            if (boreholeId is null) return null;

            var project = _projectResolver.GetProjectStateForBoreholeId(boreholeId);
            return project?._id;
        }

        #endregion
    }
}
