/*
 * Builds a four-step photo-upload wizard from file paths packed into one string, and when the
 * wizard finishes, turns its results into job-created messages that go to the store. Init must run
 * before Start: Init builds the shared wizard context from the paths, and Start hands that context
 * to the landing page, so calling Start first would pass a null context. Start chains the landing,
 * borehole, box and verify pages in that order. The verify page's done callback converts the
 * context into one message per borehole response, each with box sub-jobs, dispatches them and
 * closes the wizard.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;
using Mitatix.App.Common.Components.MyJobs;
using Mitatix.App.Common.Components.MyJobs.Messages;
using Mitatix.App.Common.Components.PhotoUploads.PhotoUploadsWizard;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.PhotoUploads
{
    public class PhotoUploadsWizardViewModel : StepWizard
    {
        private PhotoUploadsWizardContext _wizardContext;
        private readonly IEnvironment _environment;

        #region Commands

        /// <summary>
        /// Because the property is expression-bodied, each read creates a new command instance.
        /// </summary>
        public ICommand CloseCommand => new MvxCommand(() => Close(this));

        #endregion

        #region File Utilities

        /// <summary>
        /// Joins paths with "#?#", so ["a.jpg","b.jpg"] becomes "a.jpg#?#b.jpg". A round trip
        /// through ConvertFilesStringToArray only holds if no path contains that separator.
        /// </summary>
        public static string ConvertToFilesString(string[] files)
        {
            return string.Join("#?#", files);
        }

        public static string[] ConvertFilesStringToArray(string files)
        {
            // Empty segments are dropped, so "a.jpg#?##?#b.jpg" gives two entries and an empty
            // string gives an empty array.
            return files.Split(new[] {"#?#"}, System.StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion
        
        public PhotoUploadsWizardViewModel(IMvxViewModelLoader viewModelLoader, IEnvironment environment, IStore<AppState> store) : base(store, viewModelLoader)
        {
            _environment = environment;
        }

        /// <summary>
        /// Receives the packed path string and wraps each path in a FileToUpload, which the wizard
        /// pages work on through the shared context.
        /// </summary>
        public void Init(string files)
        {
            var filePaths = ConvertFilesStringToArray(files);
            var fileToUploads = new List<FileToUpload>();

            foreach (var file in filePaths)
            {
                var fileToUpload = new FileToUpload()
                {
                    FilePath = file,
                    FileName = System.IO.Path.GetFileName(file),
                    FileExtension = file.Split('.').Last(),
                    OpenFileCommand = new MvxCommand(() => _environment.Open(file)),
                };

                fileToUploads.Add(fileToUpload);
            }

            _wizardContext = new PhotoUploadsWizardContext()
            {
                Files = fileToUploads
            };
        }

        #region Overrides

        protected override void Update(AppState state)
        {
            
        }

        public override void Start()
        {
            base.Start();

            // Each page is created with empty parameters; the data they share comes from the
            // context passed to the landing page.
            var landingPage = GetViewModel<LandingPage_PhotoUploadsWizardViewModel>(new Dictionary<string, string>());
            var boreholePage = GetViewModel<BoreholeSelection_PhotoUploadsWizardViewModel>(new Dictionary<string, string>());
            var boxPage = GetViewModel<BoxSelection_PhotoUploadsWizardViewModel>(new Dictionary<string, string>());
            var verifyPage = GetViewModel<VerifyImport_PhotoUploadsWizardViewModel>(new Dictionary<string, string>());

            landingPage.Input(_wizardContext);

            landingPage.SetNextStep(boreholePage);
            boreholePage.SetNextStep(boxPage);
            boxPage.SetNextStep(verifyPage);

            // These lambdas read HasValidationErrors when they are called, so they reflect the
            // previous page's current state, not its state at wiring time.
            boreholePage.PreviousHasValidationError = () => landingPage.HasValidationErrors;
            boxPage.PreviousHasValidationError = () => boreholePage.HasValidationErrors;
            
            // Clearing first stops a repeated Start from listing the pages twice.
            StepsSource.Clear();
            StepsSource.Add(landingPage);
            StepsSource.Add(boreholePage);
            StepsSource.Add(boxPage);
            StepsSource.Add(verifyPage);

            // The callback dispatches every message before closing, so the close happens only
            // after the store has received all new jobs.
            verifyPage.SetDoneCallback(
                context =>
                {
                    foreach (var message in ConvertContextToJobCreatedMessage(context))
                    {
                        Dispatch(message);
                    }

                    Close(this);
                },
                "IMPORT");

            SelectedStep = landingPage;
        }

        /// <summary>
        /// Returns an empty list when there are no job responses or no files. Otherwise it returns
        /// one message per borehole entry, even when no file matched any of that borehole's boxes.
        /// </summary>
        private static IEnumerable<JobCreatedMessage> ConvertContextToJobCreatedMessage(PhotoUploadsWizardContext context)
        {
            if (context.JobResponses == null) return new List<JobCreatedMessage>();
            if (context.Files == null || context.Files.Count == 0) return new List<JobCreatedMessage>();

            var messages = new List<JobCreatedMessage>();

            foreach (var jobResponse in context.JobResponses)
            {
                var boreholeName = jobResponse.Key;
                var boreholeResponse = jobResponse.Value;
                var state = new ImportBoreholeProductJobState
                {
                    BoreholeName = boreholeName,
                    ClientId = context.ClientId,
                    DateCreated = boreholeResponse.DateCreated,
                    FileTypeId = boreholeResponse.FileTypeId,
                    JobDescription = $"Import {context.FileType.DisplayText} into borehole {boreholeName}.",
                    JobId = boreholeResponse.BoreholeJobId,
                    JobStatus = boreholeResponse.Status,
                    SensorId = boreholeResponse.SensorId,
                    ProjectId = context.ProjectId,
                    JobTitle = $"{boreholeName} Import",
                    SubJobs = new List<JobState>()
                };

                // Files are ordered by StartDepth, with a missing depth counted as 0, so sub-jobs
                // are added in depth order. OrderBy is stable, so equal depths keep the order of
                // the file list.
                foreach (var fileToUpload in context.Files.OrderBy(x => x.StartDepth.GetValueOrDefault()))
                {
                    // A file whose BoxJobId matches no box of this borehole adds no sub-job. If
                    // several boxes share the id, only the first one is used.
                    var box = boreholeResponse.Boxes.FirstOrDefault(x => x.BoxJobId == fileToUpload.BoxJobId);
                    if (box != null)
                    {
                        // Client, file type, project and sensor are copied from the borehole state
                        // so every box sub-job matches its parent. Rotation is derived from the
                        // wizard-wide layout and start position together with each file's own EXIF
                        // rotation.
                        var boxState = new ImportBoxProductBoxState
                        {
                            ClientId = state.ClientId,
                            FileTypeId = state.FileTypeId,
                            ProjectId = state.ProjectId,
                            SensorId = state.SensorId,
                            DateCreated = box.DateCreated,
                            BoxNumber = box.BoxNumber,
                            FilePath = fileToUpload.FilePath,
                            FileSize = fileToUpload.FileSize,
                            Width = fileToUpload.Width,
                            Height = fileToUpload.Height,
                            RotateDegrees = PhotoUploadRotation.GetRotateDegrees(context.Layout, context.CoreStartPosition, fileToUpload.ExifRotationDegrees),
                            JobId = box.BoxJobId,
                            JobStatus = box.Status,
                            JobTitle = $"{boreholeName}_{box.BoxNumber} Import",
                            JobDescription = $"Upload {fileToUpload.FilePath} for box {box.BoxNumber}."
                        };

                        state.SubJobs.Add(boxState);
                    }
                }

                messages.Add(new JobCreatedMessage(state, context.FilePattern));
            }

            return messages;
        }
        #endregion
    }
}
