using System;
using Newtonsoft.Json;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Redux.Middleware;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// If you use this object you need to be very careful.
    /// There is a non 100% safe options of using nulls to determine the state and it should only be used in memory state that is never saved or rehydrated.
    /// </summary>
    public class UpdateObject<T>
    {
        /// <summary>
        /// A new instance holds default(T), has no LastUpdated and so reports IsOld for any span
        /// until Success sets the object.
        /// </summary>
        public UpdateObject() { }
        public UpdateObject(T obj)
        {
            _obj = obj;
        }
        /// <summary>
        /// Guards the object, exception and busy flag so readers on other threads see each write
        /// whole; the timestamps set beside them share the same lock only inside the setters.
        /// </summary>
        private object _lock = new object();

        [JsonIgnore]
        public DateTime? LastUpdated { get; protected set; }

        [JsonIgnore]
        public DateTime? ExceptionLastUpdated { get; protected set; }

        public DateTime? ModifiedDate { get; protected set; }

        [JsonIgnore]
        public DateTime? LastStatusChange { get; protected set; }

        [JsonIgnore]
        public UpdateActivity? Activity { get; protected set; }

        /// <summary>
        /// Null means the source did not say whether the data changed, which is not the same as
        /// false.
        /// </summary>
        public bool? DidChange { get; protected set; }

        /// <summary>
        /// Used to clear any errors which occured during the request.
        /// We do not use the ctor to set the result because we assume there was something stored before, and there must have been a successfull outcome before.
        /// </summary>
        public void Start(UpdateActivity activity = UpdateActivity.Fetch)
        {
            // Activity is set before IsBusy so a reader that sees busy also sees which kind of
            // work is running.
            Activity = activity;
            // Going from idle to busy clears the exception into PreviousException, so a retry
            // hides the old error without losing it.
            IsBusy = true;
        }

        public void Stop() {
            IsBusy = false;
            Activity = UpdateActivity.None;
        }

        /// <summary>
        /// Null modifiedDate or didChange overwrite earlier values rather than keeping them.
        /// </summary>
        public void Success(T obj, DateTime? modifiedDate=null, bool? didChange=null)
        {
            IsBusy = false;
            Object = obj;
            ModifiedDate = modifiedDate;
            DidChange = didChange;
            Activity = UpdateActivity.None;
        }

        public void Success(Cachable<T> obj)
        {
            IsBusy = false;
            Activity = UpdateActivity.None;
            // A null result still ends the request: the object is reset to default(T) and the
            // change info dropped.
            if (obj != null)
            {
                Object = obj.Data;
                ModifiedDate = obj.ModifiedDate;
                DidChange = obj.DidChange;
            }
            else
            {
                // If we didn't get any data at all then treat it as empty (the object may be null)
                Object = default(T);
                ModifiedDate = null;
                DidChange = null;
            }
        }

        private T _obj;
        public T Object
        {
            get
            {
                lock(_lock)
                    return _obj;
            }
            protected set {
                lock (_lock)
                {
                    _obj = value;
                    // LastUpdated moves on every assignment, even when the same value is stored
                    // again, which is what IsOld measures.
                    LastUpdated = DateTime.Now;
                }
            }
        }

        private Exception _exception;

        [JsonIgnore]
        public Exception PreviousException { get; protected set; }

        [JsonIgnore]
        public Exception Exception
        {
            get
            {
                lock(_lock)
                    return _exception;
            }
            protected set {
                lock(_lock)
                {
                    _exception = value;
                    ExceptionLastUpdated = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Failure keeps the last good Object, so screens can show stale data with the error.
        /// </summary>
        public void Failure(Exception exception)
        {
            Exception = exception;
            IsBusy = false;
        }

        /// <summary>
        /// This got called immediately so it was hard to determine when a new attempt when from teh last atteompt in teh UI.
        /// Now we keep it as in PreviousException so the UI can ask for it ayt the right time and not get nulled out.
        /// </summary>
        public void ClearException()
        {
            if (Exception != null)
            {
                PreviousException = Exception;
                Exception = null;
            }
        }

        private bool _isBusy;
        [JsonIgnore]
        public bool IsBusy
        {
            get {
                lock(_lock)
                    return _isBusy;
            }
            protected set {
                lock(_lock)
                {
                    // Only a real change of state stamps LastStatusChange, so repeated Start calls
                    // keep the first start time.
                    if (_isBusy != value)
                    {
                        LastStatusChange = DateTime.Now;
                        _isBusy = value;

                        if (value == true)
                            ClearException();
                    }
                }
            }
        }

        /// <summary>
        /// This is to allow us to keep it in the database without having to decide on what properties will be saved even if not used.
        /// The LastUpdate property is what we use when deciding if it is time to update the dependant feature.
        /// </summary>
        /// <returns>True if they are more than a specific amount of time passed since the last update.</returns>
        public bool IsOld(TimeSpan timeSpan)
        {
            if (LastUpdated.HasValue)
            {
                // Example: updated at 10:00 with a 5 minute span is old after 10:05.
                return LastUpdated.Value < DateTime.Now.Subtract(timeSpan);
            }
            else
            {
                // Never loaded counts as old so the first check always triggers a fetch.
                return true;
            }
        }
    }

    public static class UpdateObjectExtensions
    {
        public static bool IsFetching<T>(this UpdateObject<T> @object)
        {
            // A failed fetch leaves Activity as Fetch but IsBusy false, so this is false after
            // Failure.
            return (@object.IsBusy && @object.Activity == UpdateActivity.Fetch);
        }
        public static bool IsSaving<T>(this UpdateObject<T> @object)
        {
            return (@object.IsBusy && @object.Activity == UpdateActivity.Save);
        }
        public static bool IsDeleting<T>(this UpdateObject<T> @object)
        {
            return (@object.IsBusy && @object.Activity == UpdateActivity.Delete);
        }
        public static bool HasException<T>(this UpdateObject<T> @object)
        {
            return (@object.Exception != null);
        }
        public static string ExceptionMessage<T>(this UpdateObject<T> @object)
        {
            return (@object.Exception?.Message);
        }
        public static bool IsFresh<T>(this UpdateObject<T> @object)
        {
            return @object.LastUpdated.IsFresh();
        }
    }
}
