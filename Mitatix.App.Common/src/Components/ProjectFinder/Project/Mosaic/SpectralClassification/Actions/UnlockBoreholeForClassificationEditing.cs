/*
 * Unlocks a borehole's spectral classification so it can be edited again. The action reads the
 * current lock, refuses to unlock a completed borehole unless a reason is given, then writes lock
 * data marked unlocked and not complete. It dispatches a fetch started message, an unlock started
 * message once validation passes, and then either success with the written lock or failure with
 * the exception. Three message classes carry these unlock outcomes keyed by borehole id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
	   public class UnlockBoreholeForClassificationEditing : AsyncAction<AppState>
	{
		   public const string Type = "UnlockBoreholeForClassificationEditing";

		   private readonly string _projectId;

		   private readonly string _boreholeId;

		   private readonly ILockRetriever _lockRetriever;

		   /// <summary>
		   ///     <see cref="SpectralClassificationBoreholeLockDataSaveFormat.unlockReason" />
		   /// </summary>
		   private readonly string _unlockReason;

		   public UnlockBoreholeForClassificationEditing(string projectId, string boreholeId, string unlockReason, ILockRetriever lockRetriever)
		       : base("UnlockBoreholeForClassificationEditing")
		   {
			      _boreholeId = boreholeId;
			      _projectId = projectId;
			      _unlockReason = unlockReason;
			      _lockRetriever = lockRetriever;
		   }

		   public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		   {
			      try
			      {
				         // This fetch started message precedes the read. Failures in the read
				         // itself are reported through the unlock failed message, since no
				         // separate fetch failure is dispatched here.
				         dispatch(new FetchSpectralClassificationBoreholeLockStarted(_boreholeId));

				         var boreholeLock = await _lockRetriever.GetSpectralClassificationLock(_projectId, _boreholeId);

				         var lockData = await boreholeLock.GetLockData(false, cancellationToken);

				         // A completed borehole needs a non-empty reason. For example, a complete
				         // lock with a null or empty reason throws, the catch below turns this
				         // into a failed message, and nothing is written.
				         if (lockData.IsComplete && string.IsNullOrEmpty(_unlockReason))
				         {
					            throw new ArgumentException("Need to give a reason to unlock a completed borehole");
				         }

				         // Both the lock and the completion flag are cleared, so unlocking a
				         // completed borehole also marks it incomplete. The reason is stored as
				         // given, even when empty for a borehole that was not complete.
				         var newLockData = new SpectralClassificationBoreholeLockDataSaveFormat()
				         {
				             isBoreholeLocked = false, unlockReason = _unlockReason, isComplete = false
				         };

				         // Dispatched only after the completion check passes, just before the
				         // write.
				         dispatch(new UnlockBoreholeForClassificationEditingStarted(_boreholeId));

				         var updatedLockData = await boreholeLock.SetLockData(newLockData, cancellationToken);

				         // Success carries the lock data returned by SetLockData, not the locally
				         // built newLockData.
				         dispatch(new UnlockBoreholeForClassificationEditingSuccess(_boreholeId, updatedLockData));
			      }
			      catch (Exception exception)
			      {
				         // Errors from lock retrieval, the reason check and the write all end here
				         // as one failure message.
				         dispatch(new UnlockBoreholeForClassificationEditingFailed(_boreholeId, exception));
			      }
		   }
	}

	   /// <summary>
	   /// Marks the point where validation has passed and the unlock write begins.
	   /// </summary>
	   public class UnlockBoreholeForClassificationEditingStarted : Message, IBoreholeSpecific
	{
		   public const string Type = "UnlockBoreholeForClassificationEditingStarted";

		   /// <summary>
		   ///     <inheritdoc cref="IBoreholeSpecific.BoreholeId" />
		   /// </summary>
		   public string BoreholeId { get; }

		   public UnlockBoreholeForClassificationEditingStarted(string boreholeId)
		       : base("UnlockBoreholeForClassificationEditingStarted")
		   {
			      BoreholeId = boreholeId;
		   }
	}

	   /// <summary>
	   /// Carries the lock data returned by the write. Through
	   /// ISpectralClassificationLockRetrievalSuccess it exposes that data as the Lock property.
	   /// </summary>
	   public class UnlockBoreholeForClassificationEditingSuccess : Message, IBoreholeSpecific, ISpectralClassificationLockRetrievalSuccess
	{
		   public const string Type = "UnlockBoreholeForClassificationEditingSuccess";

		   /// <summary>
		   ///     <inheritdoc cref="IBoreholeSpecific.BoreholeId" />
		   /// </summary>
		   public string BoreholeId { get; }

		   /// <summary>
		   ///     <inheritdoc cref="ISpectralClassificationLockRetrievalSuccess.Lock" />
		   /// </summary>
		   public ISpectralClassificationLockData Lock { get; }

		   public UnlockBoreholeForClassificationEditingSuccess(string boreholeId, ISpectralClassificationLockData classificationEditingLock)
		       : base("UnlockBoreholeForClassificationEditingSuccess")
		   {
			      BoreholeId = boreholeId;
			      Lock = classificationEditingLock;
		   }
	}

	   /// <summary>
	   /// Reports any failure of the unlock with its exception. It also implements
	   /// IBoreholeLockRetrievalFailed, which gives it the same Exception property.
	   /// </summary>
	   public class UnlockBoreholeForClassificationEditingFailed : Message, IBoreholeSpecific, IBoreholeLockRetrievalFailed
	{
		   public const string Type = "UnlockBoreholeForClassificationEditingFailed";

		   /// <summary>
		   ///     <inheritdoc cref="IBoreholeSpecific.BoreholeId" />
		   /// </summary>
		   public string BoreholeId { get; }

		   /// <summary>
		   ///     <inheritdoc cref="IBoreholeLockRetrievalFailed.Exception" />
		   /// </summary>
		   public Exception Exception { get; }

		   public UnlockBoreholeForClassificationEditingFailed(string boreholeId, Exception exception)
		       : base("UnlockBoreholeForClassificationEditingFailed")
		   {
			      BoreholeId = boreholeId;
			      Exception = exception;
		   }
	}
}
