/*
 * Runs an asynchronous fetch of one project's file type aliases and reports its progress as
 * messages. It dispatches Started before calling the read model. It then dispatches either Success
 * with the returned aliases or Failed with the exception. The project id and read model are fixed
 * at construction, so each instance fetches for a single project.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using IXTADOR.Shared.Services.Files;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectFileTypeAliases : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectFileTypeAliases";

        private readonly string _projectId;
        private readonly IFileTypeAliasReadModel _fileTypeAliasReadModel;

        public FetchProjectFileTypeAliases(string projectId,
            IFileTypeAliasReadModel fileTypeAliasReadModel)
            : base(Type)
        {
            _projectId = projectId;
            _fileTypeAliasReadModel = fileTypeAliasReadModel;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new FetchProjectFileTypeAliasesStarted(_projectId));

            // Any exception from the read model is caught and turned into a Failed message.
            // Execute therefore completes normally, and callers learn of the error only through
            // the dispatched message.
            try
            {
                var fileTypeAliases = await _fileTypeAliasReadModel.GetsFileTypeAliasForProject(_projectId);

                dispatch(new FetchProjectFileTypeAliasesSuccess(_projectId, fileTypeAliases));
            }
            catch (Exception exception)
            {
                dispatch(new FetchProjectFileTypeAliasesFailed(_projectId, exception));
            }
        }
    }
}
