/*
 * Message asking to download one borehole, carrying the project and borehole ids and an
 * MvxComponent<T> view model.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages
{
    public class DownloadBoreholeAction<T> : Message
    {
        /// <summary>
        /// nameof drops type arguments, so every DownloadBoreholeAction&lt;T&gt; shares the same
        /// Type string whatever T is.
        /// </summary>
        public const string Type = nameof(DownloadBoreholeAction<T>);

        public DownloadBoreholeAction(string projectId, string boreholeId, MvxComponent<T> viewModel) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            ViewModel = viewModel;
        }

        public string ProjectId { get; }   
        public string BoreholeId { get; }
        public MvxComponent<T> ViewModel { get; }
    }
}
