using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Redux;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common.Components.Settings.Actions
{
    /// <summary>
    /// Deletes cached folders and files while keeping stored login tokens, then restarts the app.
    /// </summary>
    class ClearAppCacheAction : AsyncAction<AppState>
    {
        public new const string Type = "ClearAppCacheAction";

        private readonly IMvxFileStore _fileStore;
        private readonly IEnvironment _environment;

        public ClearAppCacheAction(IMvxFileStore fileStore,IEnvironment environment) : base(Type)
        {
            _fileStore = fileStore;
            _environment = environment;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new ClearAppCacheStartedMessage());
            //setting field to true prevents the app from saving anything until the app restarts
            JsonPersistor.ClearingCacheDoNotSave = true;

            var ex = await ClearCacheWithRetry();

            if(ex == null)
            {
                // we're going to try and restart on the same thread because this is where we've just deleted all the cache
                // Thus if we try run this elsewhere it could fall over, leaving the person to restart themselves while everything
                // is broken
                try
                {
                    // When the restart throws, the save flag stays true, so nothing is persisted
                    // until the app is restarted by hand.
                    _environment.Restart();
                }
                catch (Exception e)
                {
                    dispatch(new ClearAppCacheFailedMessage(e));
                    return;
                }
                 
            }
            else {
                JsonPersistor.ClearingCacheDoNotSave = false;
                dispatch(new ClearAppCacheFailedMessage(ex));
            }

            
        }

        private async Task<Exception> ClearCacheWithRetry()
        {
            Exception exception = null;

            //- try to clear the cache. if we have an exception then sleep and try again
            for(int i = 0;i < 3;i++)
            {
                try
                {
                    ClearCache();
                    exception = null;
                    break;
                }
                catch(Exception e)
                {
                    exception = e;
                    await Task.Delay(1000);
                }
            }
            return exception;
        }
        public void ClearCache()
        {
            // clear folders in filesystem cache
            foreach(string s in new[]
                                {
                                    "DateModified", "filemanagement",
                                    "Temp",
                                    })
            {
                // The paths are joined with backslashes, so they assume a Windows-style path
                // separator.
                var folder = _environment.OffLineStorageRootPath + "\\" + "Mitatix" + "\\" + s;
                if(_fileStore.FolderExists(folder))
                {
                    _fileStore.DeleteFolder(folder, true);
                }
            }

            //- to avoid deleting the login we need some smarts and look in the cache folder to delete
            var root = _environment.OffLineStorageRootPath + "\\" + "Mitatix" + "\\" + "Cache";
            if(_fileStore.FolderExists(root))
            {
                foreach(var file in _fileStore.GetFilesIn(root))
                {
                    using(var fileStream = _fileStore.OpenRead(file))
                    {
                        // Only the first 3000 bytes are decoded. A token file longer than that, or
                        // a multibyte character split at the cut, can fail the check, and the file
                        // is then deleted.
                        var buff = new byte[3000];
                        fileStream.Read(buff, 0, 3000);
                        // All 3000 bytes are decoded, not only the count that was read, so a
                        // shorter file gives trailing NUL characters in the third part. That part
                        // is still non-empty.
                        var input = System.Text.Encoding.UTF8.GetString(buff, 0, 3000);
                        if(IsJwtToken(input))
                        {
                            continue;
                        }

                    }
                    // Every other file in the cache folder is deleted, including ones that failed
                    // to open or read.
                    _fileStore.DeleteFile(file);
                }
            }
        }

        /// <summary>
        /// A loose check: any text with exactly two dots and three non-empty parts counts, e.g.
        /// "a.b.c". The signature is not checked.
        /// </summary>
        internal bool IsJwtToken(string token)
        {
            //-jwt token has 3 parts seperated by full stops as this is required by RFC 7519
            var parts = token.Split('.');
            if(parts.Length == 3)
            {
                if(!string.IsNullOrEmpty(parts[0]) && !string.IsNullOrEmpty(parts[1]) && !string.IsNullOrEmpty(parts[2]))
                {
                    // token has 3 parts so likely to be jwt
                    return true;
                }
            }
            return false;
        }
    }

    public class ClearAppCacheStartedMessage : Message
    {
        public new const string Type = "ClearAppCacheStartedMessage";

        public ClearAppCacheStartedMessage() : base(Type)
        {
        }
    }

    public class ClearAppCacheFailedMessage : Message
    {
        public new const string Type = "ClearAppCacheFailedMessage";

        public Exception Exception { get; }

        public ClearAppCacheFailedMessage(Exception exception) : base(Type)
        {
            Exception = exception;
        }
    }
}
