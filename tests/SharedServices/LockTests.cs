/*
 * Exercises the lock retriever over a loopback service that answers queued replies in turn and
 * records each request as its method and path plus its body. Obtaining a masking or borehole lock
 * object sends nothing. The tests then call GetLockData, ReleaseLock or SetLockData and check both
 * the data returned and how many requests reached the service. Expiry times are written as Unix
 * seconds relative to now, so they hold whenever the tests run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Xunit;

namespace Mitatix.Tests.SharedServices
{
    public class LockTests
    {
        /// <summary>
        /// Negative minutes give a time already past, and the fraction of a second is dropped.
        /// </summary>
        private static string UnixIn(double minutes) =>
            ((long)DateTime.UtcNow.AddMinutes(minutes).UnixSecondsFromDate()).ToString();

        /// <summary>
        /// A masking lock is ours while it has not expired; it is asked for again once less than
        /// five minutes remain.
        /// </summary>
        [Theory]
        [InlineData(201, 60, true, 1)]
        [InlineData(201, 3, true, 2)]
        [InlineData(201, -1, false, 2)]
        public async Task AMaskingLockIsReusedUntilCloseToItsExpiry(int status, double minutesLeft, bool mine, int requests)
        {
            using (var service = new Loopback())
            {
                // With an hour left, the second read reuses the lock, making one request. With
                // three minutes left, which is under five, the lock is asked for again. Once
                // expired, it is not ours and is asked for again.
                var body = "{\"BoxId\":\"box1\",\"LockedBy\":\"ann\",\"LockExpires\":" + UnixIn(minutesLeft) + "}";
                service.Reply(status, body);
                service.Reply(status, body);
                // Getting the lock object sends nothing; only GetLockData does.
                var boxLock = await new RemoteAwsLockRetriever(service.Client()).GetMaskingLock("box1");

                var data = await boxLock.GetLockData(CancellationToken.None);
                await boxLock.GetLockData(CancellationToken.None);

                Assert.Equal(mine, data.IsMine);
                Assert.Equal("ann", data.LockedBy);
                Assert.Equal(requests, service.Requests.Count);
                Assert.All(service.Requests, r => Assert.Equal("POST /filemanagement/v1/imageproduct/box/box1/boxmask/lock", r.Item1));
            }
        }

        [Fact]
        public async Task AReleasedMaskingLockIsAskedForAgain()
        {
            using (var service = new Loopback())
            {
                var body = "{\"LockExpires\":" + UnixIn(60) + "}";
                service.Reply(201, body);
                // The release is answered with an empty body.
                service.Reply(200, "");
                service.Reply(201, body);
                var boxLock = await new RemoteAwsLockRetriever(service.Client()).GetMaskingLock("box2");

                await boxLock.GetLockData(CancellationToken.None);
                await boxLock.ReleaseLock(CancellationToken.None);
                await boxLock.GetLockData(CancellationToken.None);

                // Cutting at "/lock" drops the method and the box path; after the release, the
                // lock is requested again although an hour remained.
                Assert.Equal(new[] { "/lock", "/lock/release", "/lock" },
                    service.Requests.Select(r => r.Item1.Substring(r.Item1.IndexOf("/lock", StringComparison.Ordinal))));
            }
        }

        [Theory]
        [InlineData(true, -10d, null, true, false)]
        [InlineData(true, 10d, null, false, false)]
        [InlineData(true, null, null, true, false)]
        [InlineData(false, null, true, false, true)]
        [InlineData(false, null, null, false, false)]
        public async Task ABoreholeLockCanBeUnlockedOnceItsTimeHasPassed(bool locked, double? minutesToUnlockable, bool? mine, bool canUnlock, bool canLock)
        {
            using (var service = new Loopback())
            {
                // A locked borehole can be unlocked when the unlock time is ten minutes past or
                // absent, but not when it is ten minutes ahead. An unlocked borehole can be locked
                // only when IsMine is true.
                service.Reply(200, "{\"IsBoreholeLocked\":" + locked.ToString().ToLower() +
                                   (minutesToUnlockable == null ? "" : ",\"LockInaccessibleTime\":" + UnixIn(minutesToUnlockable.Value)) +
                                   (mine == null ? "" : ",\"IsMine\":" + mine.ToString().ToLower()) + "}");
                var project = Guid.NewGuid().ToString("N");
                var boreholeLock = await new RemoteAwsLockRetriever(service.Client()).GetSegmentEditingLock(project, "bh1");

                var data = await boreholeLock.GetLockData(false, CancellationToken.None);

                Assert.Equal(canUnlock, data.CanUnlockBorehole());
                Assert.Equal(canLock, data.CanLockBorehole());
                Assert.Equal(!locked, data.IsUnlocked());
                // Reading lock data is a GET on the segments path, sent once.
                Assert.Equal("GET /boreholemetadata/v1/boreholeEditComplete/project/" + project + "/borehole/bh1/segments",
                    service.Requests.Single().Item1);
            }
        }

        [Fact]
        public async Task BoreholeLockDataIsKeptForAMinuteUnlessForcedOrSaved()
        {
            using (var service = new Loopback())
            {
                // Three replies serve three requests: the first read, the forced read and the
                // save. The second read within the minute is served without a request.
                service.Reply(200, "{\"IsBoreholeLocked\":false,\"IsMine\":true}");
                service.Reply(200, "{\"IsBoreholeLocked\":false,\"IsMine\":true}");
                service.Reply(201, "{\"IsBoreholeLocked\":true,\"LockedBy\":\"bob\"}");
                var project = Guid.NewGuid().ToString("N");
                var boreholeLock = await new RemoteAwsLockRetriever(service.Client()).GetSpectralClassificationLock(project, "bh1");

                await boreholeLock.GetLockData(false, CancellationToken.None);
                await boreholeLock.GetLockData(false, CancellationToken.None);
                await boreholeLock.GetLockData(true, CancellationToken.None);
                // The save is a POST answered 201 with another user's lock, and that reply is what
                // SetLockData returns.
                var saved = await boreholeLock.SetLockData(new SpectralClassificationBoreholeLockDataSaveFormat { isBoreholeLocked = true }, CancellationToken.None);

                Assert.Equal("bob", saved.LockedBy);
                Assert.True(saved.IsLocked());
                var requests = service.Requests.ToArray();
                Assert.Equal(3, requests.Length);
                Assert.StartsWith("POST ", requests[2].Item1);
                Assert.Contains("\"isBoreholeLocked\":true", requests[2].Item3);
                // An unlock reason left unset is not written at all.
                Assert.DoesNotContain("unlockReason", requests[2].Item3);
            }
        }

        /// <summary>
        /// A lock held by another user is refused with 403 and that lock's data, which reaches the
        /// caller as the holder's lock instead of an error.
        /// </summary>
        [Fact]
        public async Task ALockHeldByAnotherUserAnswersItsHolder()
        {
            using (var service = new Loopback())
            {
                // One 403 per lock kind, each carrying its holder: masking, borehole segment
                // editing and project mineral.
                service.Reply(403, "{\"BoxId\":\"box3\",\"LockedBy\":\"ann\",\"LockExpires\":" + UnixIn(60) + "}");
                service.Reply(403, "{\"IsBoreholeLocked\":true,\"LockedBy\":\"bob\",\"IsMine\":false}");
                service.Reply(403, "{\"IsProjectLocked\":true,\"LockedBy\":\"cy\",\"IsMine\":false}");
                var retriever = new RemoteAwsLockRetriever(service.Client());
                var project = Guid.NewGuid().ToString("N");

                // Each call returns the holder's data rather than throwing.
                var box = await (await retriever.GetMaskingLock("box3")).GetLockData(CancellationToken.None);
                var borehole = await (await retriever.GetSegmentEditingLock(project, "bh1"))
                    .SetLockData(new SegmentEditingBoreholeLockDataSaveFormat { isBoreholeLocked = true }, CancellationToken.None);
                var projectLock = await (await retriever.GetProjectMineralLock(project))
                    .SetLockData(new ProjectMineralLockDataSaveFormat { isProjectLocked = true }, CancellationToken.None);

                Assert.Equal("ann", box.LockedBy);
                Assert.False(box.IsMine);
                Assert.Equal("bob", borehole.LockedBy);
                Assert.Equal("cy", projectLock.LockedBy);
            }
        }
    }
}
