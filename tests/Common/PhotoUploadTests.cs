using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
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
            using (var shell = new Shell())
            {
                Shell.Register<IImageFileHandler>(new ImageFileHandler());
                shell.AddBorehole("Site A", "BH1");
                shell.Store.State.NavigationState = new NavigationState("c1", "p1");
                var photo = Path.Combine(shell.Root, "photos", "1_0_1.5.jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(photo));
                using (var image = new Bitmap(40, 20)) image.Save(photo, ImageFormat.Jpeg);
                var wizard = (PhotoUploadsWizardViewModel)Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest<PhotoUploadsWizardViewModel>(
                    new MvxBundle(new Dictionary<string, string> { { "files", PhotoUploadsWizardViewModel.ConvertToFilesString(new[] { photo }) } })), null);

                var landing = (LandingPage_PhotoUploadsWizardViewModel)wizard.StepsSource[0];
                landing.SelectedCropType = landing.AvailableCropTypes[0];
                landing.SelectedCaptureMode = landing.AvailableCaptureModes[0];
                landing.HandleNext(() => { });

                var preview = ((BoreholeSelection_PhotoUploadsWizardViewModel)wizard.StepsSource[1]).PreviewFile;
                Assert.Equal(("1", 0.0, 1.5), (preview.BoxName, preview.StartDepth, preview.EndDepth));
            }
        }

        /// <summary>
        /// A depth written with a decimal comma, which the pattern accepts, is read as a decimal:
        /// "1_10,5_12.jpg" is box 1 from 10.5 to 12.
        /// </summary>
        [Fact]
        public void A_depth_with_a_decimal_comma_is_read_as_a_decimal()
        {
            OnBoreholeStep("1_10,5_12.jpg", step =>
                Assert.Equal(("1", 10.5, 12.0), (step.PreviewFile.BoxName, step.PreviewFile.StartDepth, step.PreviewFile.EndDepth)));
        }

        /// <summary>
        /// A pattern that is not yet a valid expression while the user types it, such as one with an
        /// open bracket, shows an error on the preview instead of throwing.
        /// </summary>
        [Fact]
        public void A_pattern_being_typed_that_is_not_yet_valid_shows_an_error()
        {
            OnBoreholeStep("1_0_1.5.jpg", step =>
            {
                step.FilePattern = "{boxName}_{from}_{to}[";

                Assert.Equal("The pattern is not valid.", step.PreviewError);
            });
        }

        private static void OnBoreholeStep(string fileName, System.Action<BoreholeSelection_PhotoUploadsWizardViewModel> then)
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

                then((BoreholeSelection_PhotoUploadsWizardViewModel)wizard.StepsSource[1]);
            }
        }
    }
}
