/*
 * A background job that uploads one box image for a borehole import. The static Execute delegate
 * is handed to the base Job and receives the job back, so it casts to reach the instance fields.
 * It fetches a pre-signed upload URL, rotates the image into a temporary file when needed, uploads
 * the file and then deletes the temporary copy. Failures are thrown out of Execute.
 */
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.JobManagerService;
using IXTADOR.Shared.Services.JobManagerService.DataTransferObjects;
using Mitatix.App.Common.Components.MyJobs;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Services.Caching;
using MvvmCross.Plugins.File;
using System;
using System.Linq;
using System.Threading;

namespace Mitatix.App.Common.Components.Settings
{
    public class UploadBoxFileJob : Job, IUploadJob
    {
        protected readonly ImportBoxProductBoxState _boxImport;
        protected readonly IJobManagerService _jobManagerService;
        protected readonly IMvxFileStore _fileStore;
        protected readonly IFileOfferer _fileOfferer;
        protected readonly string _boreholeJobId;
        protected readonly IEnvironment _environment;

        public UploadBoxFileJob(IFileOfferer fileOfferer, IMvxFileStore fileStore, IJobManagerService jobManagerService, ImportBoxProductBoxState importBoxProductJob, string boreholeJobId, IEnvironment environment) : base(Execute)
        {
            _jobManagerService = jobManagerService;
            _boxImport = importBoxProductJob;
            _fileStore = fileStore;
            _fileOfferer = fileOfferer;
            _boreholeJobId = boreholeJobId;
            _environment = environment;
        }

        private static async System.Threading.Tasks.Task Execute(IJob job, CancellationToken cancellationToken)
        {
            var theJob = job as UploadBoxFileJob;
            // If the job is not an UploadBoxFileJob, Execute does nothing and completes.
            if (theJob != null)
            {
                // The content type is "image/" plus the text after the last dot of the path, so
                // "C:/box/01.jpg" gives "image/jpg"; a path without a dot uses the whole path.
                var urlResult = await theJob._jobManagerService.GetImportJobUrl(new BoreholeImportFileRequest
                {
                    BoreholeJobId = theJob._boreholeJobId,
                    BoxJobId = theJob._boxImport.JobId,
                    ClientId = theJob._boxImport.ClientId,
                    FileTypeId = theJob._boxImport.FileTypeId,
                    ProjectId = theJob._boxImport.ProjectId,
                    Sensor = theJob._boxImport.SensorId,
                    ContentType = "image/" + theJob._boxImport.FilePath.Split('.').Last()                    
                });

                var filePath = theJob._boxImport.FilePath;
                string tempFileToDelete = null;
                // Rotation happens only for a nonzero angle, and the rotated copy is the file
                // uploaded and later deleted.
                if (theJob._boxImport.RotateDegrees != 0)
                {
                    tempFileToDelete = theJob._environment.RotateToTemp(theJob._boxImport.FilePath, theJob._boxImport.RotateDegrees);
                    filePath = tempFileToDelete;
                }

                try 
                { 
                    var fileOnFile = new FileOnDisk(theJob._fileStore, filePath);
                    var uploadMessage = await theJob._fileOfferer.UploadWithPreSignedUrl(fileOnFile, urlResult.UploadUrl);

                    // A non-null result from the upload is an exception, and it is thrown so the
                    // job fails.
                    if (uploadMessage != null)
                        throw uploadMessage;
                }
                finally
                {
                    // Deletes the rotated temporary file whether the upload succeeded or threw.
                    // Failures in GetImportJobUrl or in the rotation happen before the try, so no
                    // deletion runs then.
                    if (tempFileToDelete != null)
                        theJob._environment.DeleteFile(tempFileToDelete);
                }
            }
        }
    }
}
