/*
 * Saves a project's pending spectral classification edits as one async Redux-style action,
 * reporting progress through three project-tagged messages. Execute hands the stored project id
 * and two writers to the static Run. Run dispatches Started, saves the project's used mineral
 * groups, waits one second, saves the mineral spectral classification, then dispatches Success. An
 * exception from any step is dispatched as Failure with that exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
	internal class SaveProjectSpectralClassificationPendingEdits : AsyncAction<AppState>
	{
		IProjectMineralGroupWriteModel mineralWriter;
		IClassificationWriteModel classificationWriter;
		string projectId;
		public const string Type = "SaveProjectSpectralClassificationPendingEdits";

		/// <summary>
		/// The writers and project id are kept only so that Execute can pass them to Run.
		/// </summary>
		public SaveProjectSpectralClassificationPendingEdits(string projectId, IProjectMineralGroupWriteModel mineralWriter, IClassificationWriteModel classificationWriter) : base(Type)
		{
			this.mineralWriter = mineralWriter;
			this.projectId = projectId;
			this.classificationWriter = classificationWriter;
		}

		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
			await Run(dispatch, getState, cancellationToken, projectId, mineralWriter, classificationWriter);
		}

		/// <summary>
		/// Static, so other code can run the same save sequence with its own writers without
		/// building an action.
		/// </summary>
		public static async Task Run(
			Action<Message> dispatch,
			Func<AppState> getState,
			CancellationToken cancellationToken,
			string projectId,
			IProjectMineralGroupWriteModel mineralWriter,
			IClassificationWriteModel classificationWriter
		)
		{
			try
			{
				dispatch(new SaveProjectSpectralClassificationPendingEditsStarted(projectId));
				// The steps run in order: if this save throws, the classification save and Success
				// are skipped and Failure is dispatched instead.
				await SaveProjectUsedMineralGroups.Run(dispatch, getState, cancellationToken, projectId, mineralWriter, true);
				//add a delay as to avoid two files being open at the same time on the tablets.
				await Task.Delay(1000);
				await SaveProjectMineralSpectralClassification.Run(dispatch, getState, cancellationToken, projectId, classificationWriter, true);
				dispatch(new SaveProjectSpectralClassificationPendingEditsSuccess(projectId));
			}
			catch (Exception ex)
			{
				// Every exception, including an OperationCanceledException thrown by either save,
				// is caught here, so Run's task completes normally and callers learn of failure
				// only through this message.
				dispatch(new SaveProjectSpectralClassificationPendingEditsFailure(projectId, ex));
			}

		}
	}

	public class SaveProjectSpectralClassificationPendingEditsStarted : Message, IProjectSpecific
	{
		public const string Type = "SaveProjectSpectralClassificationPendingEditsStarted";
		public SaveProjectSpectralClassificationPendingEditsStarted(String projectId) : base(Type)
		{
			ProjectId = projectId;
		}

		public string ProjectId { get; }
	}

	public class SaveProjectSpectralClassificationPendingEditsSuccess : Message, IProjectSpecific
	{
		public const string Type = "SaveProjectSpectralClassificationPendingEditsSuccess";
		public string ProjectId { get; }

		public SaveProjectSpectralClassificationPendingEditsSuccess(String projectId) : base(Type)
		{
			ProjectId = projectId;
		}
	}

	/// <summary>
	/// Carries the caught exception so that message handlers can inspect or report the cause.
	/// </summary>
	public class SaveProjectSpectralClassificationPendingEditsFailure : Message, IProjectSpecific
	{
		public const string Type = "SaveProjectSpectralClassificationPendingEditsFailure";
		public SaveProjectSpectralClassificationPendingEditsFailure(String projectId, Exception exception) : base(Type)
		{
			ProjectId = projectId;
			Exception = exception;
		}

		public string ProjectId { get; }

		public Exception Exception { get; }
	}
}
