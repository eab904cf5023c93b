using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Locks
{
    public static class LockExtensions
    {
        /// <summary>
        /// SaveData for a lock: SaveData throws on 403, whose body is the lock held by another
        /// user, so that answer is handed back as the response for ReadLockResponse to read.
        /// </summary>
        internal static async Task<HttpResponseMessage> SaveLockData(this IMicroServiceRequestInterface microService, string relativePath, string jsonPayload, IDictionary<string, string> headers = null)
        {
            try
            {
                return await microService.SaveData(relativePath, jsonPayload, headers);
            }
            catch (HttpFailureResponse failure) when (failure.Code == HttpStatusCode.Forbidden)
            {
                return new HttpResponseMessage(failure.Code) { Content = new StringContent(failure.As<string>()) };
            }
        }

        /// <summary>
        /// A null record counts as not unlocked, while IsLocked returns null for it, so the two are
        /// not simple negations of each other.
        /// </summary>
        public static bool IsUnlocked(this IBoreholeLockData lockData)
        {
            if (lockData == null)
            {
                return false;
            }
            return ! lockData.IsBoreholeLocked;
        }

        public static bool? IsLocked(this IBoreholeLockData lockData)
        {
            return lockData?.IsBoreholeLocked;
        }

        /// <summary>
        /// Dereferences lockData without a null check, so a null record throws here.
        /// </summary>
        public static bool CanUnlockBorehole(this IBoreholeLockData lockData)
        {
            if (lockData.IsBoreholeLocked)
            {
                // If borehole is locked and we have an unlock time
                if (lockData.UnlockableTime != null)
                {
                    // The unlock time is compared against UtcNow, so it must be stored in UTC.
                    if (lockData.UnlockableTime.Value < DateTime.UtcNow)
                    {
                        return true;
                    }
                    return false;
                }
                // A locked borehole without an unlock time can always be unlocked
                return true;
            }
            // If borehole is not locked, then we can't unlock it - it's already open.
            return false;
        }

        /// <summary>
        /// IsMine is nullable; null counts as not ours. A null record throws here.
        /// </summary>
        public static bool CanLockBorehole(this IBoreholeLockData lockData)
        {
            // Only when it's not locked already and the lock is ours.
            return ! lockData.IsBoreholeLocked && lockData.IsMine == true;
        }
    }
}
