/*
 * Implements the verification step of the photo upload wizard. On input it submits one borehole
 * import job per borehole for the files still selected, and stores each response in the wizard
 * context. The submission runs through a LoaderViewModel, and the Error and Success properties
 * report the outcome to the view. Activation is refused while any kept file carries an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.JobManagerService;
using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;

namespace Mitatix.App.Common.Components.PhotoUploads.PhotoUploadsWizard
{
    public class VerifyImport_PhotoUploadsWizardViewModel : Step<AppState, PhotoUploadsWizardContext>
    {
        private LoaderViewModel _loader;
        private string _error;
        private bool _success;
        private IJobManagerService _jobManagerService;

        public override string Label => "Verify";
        public override int Index => 4;

        public LoaderViewModel Loader
        {
            get => _loader;
            set
            {
                if (Equals(_loader, value)) { return; }
                _loader = value;
                RaisePropertyChanged(() => Loader);
            }
        }

        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value)) { return; }
                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public bool Success
        {
            get => _success;
            set
            {
                if (_success == value) { return; }
                _success = value;
                RaisePropertyChanged(() => Success);
            }
        }

        public VerifyImport_PhotoUploadsWizardViewModel(IStore<AppState> store, IJobManagerService jobManagerService) : base(store)
        {
            // Input relies on this loader's IsLoading flag to avoid starting a second submission.
            Loader = new LoaderViewModel(null);
            _jobManagerService = jobManagerService;
        }

        public override bool CanActivate(PhotoUploadsWizardContext result)
        {
            // Files marked for removal are ignored, so an erroring file the user has discarded
            // does not block this step.
            return base.CanActivate(result) && !result.Files.Any(x => !x.IsMarkedForRemoval && x.Error != null);
        }

        private async Task SubmitJobForValidation()
        {
            await Task.Delay(800);
            // Cleared before the loop so that Error afterwards reflects only this run.
            Error = null;
            // Groups the kept files by borehole name; for example, five files across two boreholes
            // yield two import requests.
            var groups = Context.Files
                .Where(x => !x.IsMarkedForRemoval)
                .GroupBy(x => x.Borehole.BoreholeName);
            foreach (var group in groups)
            {
                try
                {
                    foreach (var file in group)
                    {
                        // Each file gets a fresh id before the request is built, so the request's
                        // boxes and the context's files share the same BoxJobId.
                        file.BoxJobId = MongoHelper.GenerateNewId();
                    }
                    // Borehole id and name come from the group's first file; the grouping key
                    // guarantees a shared name but not a shared id.
                    var jobResponse = await _jobManagerService.CreateImportJob(new BoreholeImportJobRequest()
                    {
                        BoreholeId = group.First().Borehole.BoreholeId,
                        BoreholeName = group.First().Borehole.BoreholeName,
                        IgnoreWarnings = true,
                        ClientId = Context.ClientId,
                        ProjectId = Context.ProjectId,
                        Sensor = (int)ResolveSensor(Context.FileType.CaptureMode),
                        FileTypeId = Context.FileType.FileTypeId,
                        IsTLBR = Context.IsTLBR,
                        InFeet = Context.InFeet,
                        Boxes = group.Select(x => new BoreholeImportJobBoxRequest(){
                            BoxJobId = x.BoxJobId,
                            BoxId = x.ExistingBox?.BoxId,
                            BoxNumber = x.BoxName,
                            BoxStart = x.StartDepth.GetValueOrDefault(),
                            BoxEnd = x.EndDepth.GetValueOrDefault(),
                            Extension = x.FileExtension,
                            Width = x.Width,
                            Height = x.Height
                        }).ToList()
                    });
                    // Keyed by borehole name, so a rerun overwrites that borehole's earlier
                    // response.
                    Context.JobResponses[group.Key] = jobResponse;
                }
                catch (Exception ex)
                {
                    // A failing borehole does not stop the loop; later groups are still submitted,
                    // and a later failure replaces this message.
                    Error = ex.NiceMessage();
                }
            }
            // True only if no group threw; with no kept files the loop never runs, so Success is
            // true.
            Success = Error == null;
        }

        private static Sensor ResolveSensor(CaptureModeEnum captureMode)
        {
            // Wet maps to WetCamera and UV to UltraViolet; any other capture mode falls back to
            // RGB.
            switch (captureMode)
            {
                case CaptureModeEnum.Wet: return Sensor.WetCamera;
                case CaptureModeEnum.UV: return Sensor.UltraViolet;
                default: return Sensor.RGB;
            }
        }

        public override void Input(PhotoUploadsWizardContext result)
        {
            base.Input(result);
            // Skips submission while a previous one is still loading, so a repeated Input call
            // does not send duplicate jobs.
            if (!Loader.IsLoading)
            {
                Loader.Load(SubmitJobForValidation);
            }
        }

        protected override void Update(AppState state)
        {
        }
    }
}
