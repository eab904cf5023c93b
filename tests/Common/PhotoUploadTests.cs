using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using IXTADOR.Shared.Services.Files;
using Mitatix.App;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.PhotoUploads;
using Mitatix.App.Common.Components.PhotoUploads.PhotoUploadsWizard;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class PhotoUploadTests
    {
        /// <summary>
        /// A photo dropped from a folder is parsed by its file name alone: the box and depths of
        /// "/…/photos/1_0_1.5.jpg" are box 1 from 0 to 1.5.
        /// </summary>
        [Fact]
        public void A_dropped_photo_is_parsed_by_its_file_name_without_its_folder()
        {
            OnBoreholeStep("1_0_1.5.jpg", wizard =>
            {
                var preview = ((BoreholeSelection_PhotoUploadsWizardViewModel)wizard.StepsSource[1]).PreviewFile;
                Assert.Equal(("1", 0.0, 1.5), (preview.BoxName, preview.StartDepth, preview.EndDepth));
            });
        }

        /// <summary>
        /// A depth written with a decimal comma, which the pattern accepts, is read as a decimal:
        /// "1_10,5_12.jpg" is box 1 from 10.5 to 12.
        /// </summary>
        [Fact]
        public void A_depth_with_a_decimal_comma_is_read_as_a_decimal()
        {
            OnBoreholeStep("1_10,5_12.jpg", wizard =>
            {
                var preview = ((BoreholeSelection_PhotoUploadsWizardViewModel)wizard.StepsSource[1]).PreviewFile;
                Assert.Equal(("1", 10.5, 12.0), (preview.BoxName, preview.StartDepth, preview.EndDepth));
            });
        }

        /// <summary>
        /// A pattern that is not yet a valid expression while the user types it, such as one with an
        /// open bracket, shows an error on the preview instead of throwing.
        /// </summary>
        [Fact]
        public void A_pattern_being_typed_that_is_not_yet_valid_shows_an_error()
        {
            OnBoreholeStep("1_0_1.5.jpg", wizard =>
            {
                var step = (BoreholeSelection_PhotoUploadsWizardViewModel)wizard.StepsSource[1];
                step.FilePattern = "{boxName}_{from}_{to}[";

                Assert.Equal("The pattern is not valid.", step.PreviewError);
            });
        }

        /// <summary>
        /// A photo over 20 MB is refused on the box step even when its depths are right: checking
        /// the depths keeps the size error set while the photo was loaded.
        /// </summary>
        [Fact]
        public void A_photo_over_20_MB_stays_refused_after_its_depths_are_checked()
        {
            OnBoreholeStep("1_0_1.5.jpg", wizard =>
            {
                // Shown, the landing step takes the project from the store.
                wizard.OnResume();
                Assert.True(Shell.PumpUntil(() => ((LandingPage_PhotoUploadsWizardViewModel)wizard.StepsSource[0]).ProjectName == "Site A", 10));
                var boreholes = (BoreholeSelection_PhotoUploadsWizardViewModel)wizard.StepsSource[1];
                using (var file = File.OpenWrite(boreholes.PreviewFile.FilePath)) file.SetLength(21L * 1024 * 1024);
                boreholes.UseManualBoreholeName = true;
                boreholes.BoreholeName = "BH1";
                boreholes.HandleNext(() => { });

                var boxes = (BoxSelection_PhotoUploadsWizardViewModel)wizard.StepsSource[2];
                Assert.True(Shell.PumpUntil(() => boxes.Files.Count == 1 && !boxes.Loader.IsLoading, 10), "the box step did not load the photo");

                Assert.Equal((0.0, 1.5), (boxes.Files.Single().StartDepth, boxes.Files.Single().EndDepth));
                Assert.Equal("The file is larger than 20mb and cannot be uploaded.", boxes.Files.Single().Error);
                Assert.True(boxes.HasValidationErrors);
            });
        }

        /// <summary>
        /// Opens the wizard on the photo, answers the landing step and hands on the wizard, whose
        /// borehole step then shows the photo.
        /// </summary>
        private static void OnBoreholeStep(string fileName, System.Action<PhotoUploadsWizardViewModel> then)
        {
            using (var shell = new Shell())
            {
                Shell.Register<IImageFileHandler>(new ImageFileHandler());
                shell.AddBorehole("Site A", "BH1");
                shell.Store.State.NavigationState = new NavigationState("c1", "p1");
                var photo = Path.Combine(shell.Root, "photos", fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(photo));
                using (var image = new Bitmap(40, 20)) image.Save(photo, ImageFormat.Jpeg);
                var wizard = (PhotoUploadsWizardViewModel)Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest<PhotoUploadsWizardViewModel>(
                    new MvxBundle(new Dictionary<string, string> { { "files", PhotoUploadsWizardViewModel.ConvertToFilesString(new[] { photo }) } })), null);

                var landing = (LandingPage_PhotoUploadsWizardViewModel)wizard.StepsSource[0];
                landing.SelectedCropType = landing.AvailableCropTypes[0];
                landing.SelectedCaptureMode = landing.AvailableCaptureModes[0];
                landing.HandleNext(() => { });

                then(wizard);
            }
        }
    }
}
