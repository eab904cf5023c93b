using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
	/// <summary>
	/// Saves an AnnotationInstance to the database. If the instance doesn't have an ID we assume it's a new one and update the model in place so 
	/// callers can use the new data, otherwise we do a straight update over that instance
	/// </summary>
	public class SaveAnnotationInstanceAction : AsyncAction<AppState>
	{
		public const string Type = "SaveAnnotationInstanceAction";
		private AnnotationInstance _instance;
		private readonly Action<AnnotationInstance> _successAction;
		private readonly Action<Exception> _failAction;

		public SaveAnnotationInstanceAction(AnnotationInstance toSave, Action<AnnotationInstance> successAction, Action<Exception> failureAction) : base(Type)
		{
			this._instance = toSave;
			this._successAction = successAction;
			this._failAction = failureAction;
		}

		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
			try
			{
				var boreholeMetadataService = Mvx.Resolve<IXTADOR.Shared.Services.BoreholeMetadataService.IBoreholeMetadataService>();
				// Only a null _id counts as new. The field is reassigned with the created
				// instance, so the success callback and the saved message carry the service's copy
				// rather than the one passed in.
				if (_instance._id == null)
				{
					// create
					_instance = await boreholeMetadataService.CreateAnnotationInstance(_instance);
				}
				else
				{
					// update
					await boreholeMetadataService.UpdateAnnotationInstance(_instance);
				}
				// The saved message is dispatched before the success callback runs. A failure is
				// only reported through the fail callback, and no failure message is dispatched.
				dispatch(new AnnotationInstanceSavedMessage(_instance));
				_successAction?.Invoke(_instance);
			}
			catch (Exception ex)
			{
				_failAction?.Invoke(ex);
			}
		}
	}

	/// <summary>
	/// Deletes a specific AnnotationInstance. Note that it will only do this if the instance already has an ID, 
	/// it has already been created.
	/// </summary>
	public class DeleteAnnotationInstanceAction : AsyncAction<AppState>
	{
		public const string Type = "DeleteAnnotationInstanceAction";
		private AnnotationInstance _instance;
		private readonly Action<AnnotationInstance> _successAction;
		private readonly Action<Exception> _failAction;

		public DeleteAnnotationInstanceAction(AnnotationInstance toDelete, Action<AnnotationInstance> successAction, Action<Exception> failureAction) : base(Type)
		{
			this._instance = toDelete;
			this._successAction = successAction;
			this._failAction = failureAction;
		}

		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
			try
			{
				var boreholeMetadataService = Mvx.Resolve<IXTADOR.Shared.Services.BoreholeMetadataService.IBoreholeMetadataService>();
				// An instance with no ID was never stored, so the service is not called.
				if (_instance._id != null)
				{
					// The delete call reports failure by returning an Exception rather than
					// throwing. Exceptions it does throw are routed to the same fail callback by
					// the catch below.
					var error = await boreholeMetadataService.DeleteAnnotationInstance(_instance);
					if (error != null)
					{
						_failAction?.Invoke(error);
					}
					else
					{
						// The deleted message is only dispatched when a stored instance was
						// actually removed. The branch for an instance without an ID calls success
						// without dispatching it.
						dispatch(new AnnotationInstanceDeletedMessage(_instance));
						_successAction?.Invoke(_instance);
					}
				}
				else
				{
					// we didn't have an instance to delete here, just call through with the success action
					_successAction?.Invoke(_instance);
				}
			}
			catch (Exception ex)
			{
				_failAction?.Invoke(ex);
			}
		}
	}

	public class AnnotationInstanceDeletedMessage : Message, IProjectSpecific, IBoreholeSpecific
	{
		public const string Type = "AnnotationInstanceDeletedMessage";
		public AnnotationInstanceDeletedMessage(AnnotationInstance instance) : base(Type)
		{
			AnnotationInstance = instance;
		}

		public AnnotationInstance AnnotationInstance { get; }

		/// <summary>
		/// These read through AnnotationInstance on every access, so constructing the message with
		/// a null instance only fails when one of these is read.
		/// </summary>
		public string ProjectId => AnnotationInstance.ProjectId;
		public string BoreholeId => AnnotationInstance.BoreholeId;
		/// <summary>
		/// This exposes the group id under the name CollectionId, while the saved message exposes
		/// the same value as AnnotationGroupId.
		/// </summary>
		public string CollectionId => AnnotationInstance.AnnotationGroupId;
	}

	public class AnnotationInstanceSavedMessage : Message, IProjectSpecific, IBoreholeSpecific
	{
		public const string Type = "AnnotationInstanceSavedMessage";
		public AnnotationInstanceSavedMessage(AnnotationInstance instance) : base(Type)
		{
			AnnotationInstance = instance;
		}

		public AnnotationInstance AnnotationInstance { get; }

		public string ProjectId => AnnotationInstance.ProjectId;
		public string BoreholeId => AnnotationInstance.BoreholeId;
		public string AnnotationGroupId => AnnotationInstance.AnnotationGroupId;


	}

	public class StopAnnotatingMessage : Message, IProjectSpecific, IBoreholeSpecific
	{
		public const string Type = "StopAnnotatingMessage";

		public string ProjectId { get; }

		public string BoreholeId { get; }

		public string GroupId { get; }

		/// <summary>
		/// A null groupId is the default, so the message can be sent without naming a group.
		/// </summary>
		public StopAnnotatingMessage(string projectId, string boreholeId, string groupId = null) : base(Type)
		{
			ProjectId = projectId;
			BoreholeId = boreholeId;
			GroupId = groupId;
		}
	}

	public class StartAnnotatingWithGroupMessage : Message, IProjectSpecific, IBoreholeSpecific
	{
		/// <summary>
		/// Message type
		/// </summary>
		public const string Type = "StartAnnotatingWithGroupMessage";
		/// <summary>
		/// Creates a StartAnnotatingWithGroupMessage
		/// </summary>
		/// <param name="group">The group we are using to annotate</param>
		/// <param name="boreholeId">The borehole we are annotating for</param>
		public StartAnnotatingWithGroupMessage(AnnotationGroupDefinition group, string boreholeId) : base(Type)
		{
			Group = group;
			BoreholeId = boreholeId;
		}

		public AnnotationGroupDefinition Group { get; }
		/// <summary>
		/// The project is read from the group each time it is accessed, so a null group throws on
		/// access rather than in the constructor.
		/// </summary>
		public string ProjectId => Group.ProjectId;
		public string BoreholeId { get; }
	}

	/// <summary>
	/// Indicates that the system started saving an annotation group definition.
	/// </summary>
	public class SaveAnnotationGroupDefinitionStarted : Message, IProjectSpecific
	{
		/// <summary>
		/// Message type
		/// </summary>
		public const string Type = "SaveAnnotationGroupDefinitionStarted";

		public SaveAnnotationGroupDefinitionStarted(string projectId) : base(Type)
		{
			ProjectId = projectId;
		}
		public string ProjectId { get; }
	}

	/// <summary>
	/// Indicates that the system saved an annotation group definition successfully.
	/// </summary>
	public class SaveAnnotationGroupDefinitionSucceeded : Message, IProjectSpecific
	{
		/// <summary>
		/// Message type
		/// </summary>
		public const string Type = "SaveAnnotationGroupDefinitionSucceeded";

		public SaveAnnotationGroupDefinitionSucceeded(AnnotationGroupDefinition definition, bool wasCreated) : base(Type)
		{
			AnnotationGroupDefinition = definition;
			// This dereferences definition, so a null definition throws in the constructor.
			ProjectId = definition.ProjectId;
			WasCreated = wasCreated;
		}
		public string ProjectId { get; }

		public AnnotationGroupDefinition AnnotationGroupDefinition { get; }

		/// <summary>
		/// Identifies whether this was a new group definition or not
		/// </summary>
		public bool WasCreated { get; }
	}

	/// <summary>
	/// Indicates that the system didn't save an anntotation group definition successfully.
	/// </summary>
	public class SaveAnnotationGroupDefinitionFailed : Message, IProjectSpecific
	{
		/// <summary>
		/// Message type
		/// </summary>
		public const string Type = "SaveAnnotationGroupDefinitionFailed";

		public SaveAnnotationGroupDefinitionFailed(string projectId, Exception error) : base(Type)
		{
			ProjectId = projectId;
			Error = error;
		}
		/// <summary>
		/// Project the annotation group belongs to
		/// </summary>
		public string ProjectId { get; }

		/// <summary>
		/// Error that caused the creation to fail
		/// </summary>
		public Exception Error { get; }
	}

	/// <summary>
	/// Indicates that a click has been made to save an annotation definition
	/// </summary>
	public class SaveAnnotationDefinitionStarted : Message, IProjectSpecific
	{
		/// <summary>
		/// Message type
		/// </summary>
		public const string Type = "SaveAnnotationDefinitionStarted";

		/// <summary>
		/// groupId is accepted but never stored, so this message exposes only ProjectId.
		/// </summary>
		public SaveAnnotationDefinitionStarted(string projectId, string groupId) : base(Type)
		{
			ProjectId = projectId;
		}
		public string ProjectId { get; }
	}
	/// <summary>
	/// Indicates that an annotation definition was saved successfully
	/// </summary>
	public class SaveAnnotationDefinitionSucceeded : Message, IProjectSpecific
	{
		/// <summary>
		/// Message type
		/// </summary>
		public const string Type = "SaveAnnotationDefinitionSucceeded";

		public SaveAnnotationDefinitionSucceeded(AnnotationDefinition definition) : base(Type)
		{
			AnnotationDefinition = definition;
			ProjectId = definition.ProjectId;
			AnnotationGroupId = definition.AnnotationGroupId;
		}
		public string ProjectId { get; }
		public string AnnotationGroupId { get; }
		public AnnotationDefinition AnnotationDefinition { get; }

	}
	/// <summary>
	/// Indicates that an annotation definition failed to save successfully
	/// </summary>
	public class SaveAnnotationDefinitionFailed : Message, IProjectSpecific
	{
		/// <summary>
		/// Message type
		/// </summary>
		public const string Type = "SaveAnnotationDefinitionFailed";

		public SaveAnnotationDefinitionFailed(string projectId, string groupId, Exception error) : base(Type)
		{
			AnnotationGroupId = groupId;
			ProjectId = projectId;
			Error = error;
		}
		public string ProjectId { get; }
		public string AnnotationGroupId { get; }
		public Exception Error { get; }
	}
	public class SaveAnnotationDefinitionAction : AsyncAction<AppState>
	{
		public const string Type = "SaveAnnotationDefinitionAction";

		private readonly Action<AnnotationDefinition> _successAction;
		private readonly Action<Exception> _failAction;
		private readonly AnnotationDefinition _annotationDefinition;
		private readonly string _projectId;
		private readonly string _groupId;

		public SaveAnnotationDefinitionAction(AnnotationDefinition definition, Action<AnnotationDefinition> successAction, Action<Exception> failureAction) : base(Type)
		{
			_annotationDefinition = definition;
			// These are copied once at construction so the Started and Failed messages use the
			// values the definition had when the action was created. The validation in Execute
			// reads the definition itself.
			_projectId = definition.ProjectId;
			_groupId = definition.AnnotationGroupId;
			_successAction = successAction;
			_failAction = failureAction;
		}

		public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
		{
			try
			{
				// Validation runs before the Started message, so a definition missing its project
				// or group fails without Started ever being sent; listeners must not expect
				// Started to precede every Failed.
				if (string.IsNullOrWhiteSpace(_annotationDefinition.ProjectId) || string.IsNullOrWhiteSpace(_annotationDefinition.AnnotationGroupId))
				{
					throw new Exception("Project or AnnotationGroup not set for annotation definition.");
				}

				dispatch(new SaveAnnotationDefinitionStarted(_projectId, _groupId));

				var svc = Mvx.Resolve<IXTADOR.Shared.Services.BoreholeMetadataService.IBoreholeMetadataService>();
				// IsNullOrWhiteSpace means an empty or blank _id counts as new and goes to create.
				// The instance and delete actions only test for null, so there an empty _id is
				// treated as existing.
				if (string.IsNullOrWhiteSpace(_annotationDefinition._id))
				{
					// new annotaiton definition,
					var definition = await svc.CreateAnnotationDefinition(_annotationDefinition);
					// The returned definition, not the local one, is the one passed to the success
					// callback and the message, so a new _id assigned by the service reaches
					// callers.
					Complete(dispatch, definition);
				}
				else
				{
					// existing annotaiton definition, update
					var definition = await svc.UpdateAnnotationDefinition(_annotationDefinition);
					Complete(dispatch, definition);
				}
			}
			catch (Exception ex)
			{
				FailWithException(dispatch, ex);
			}
		}

		private void Complete(Action<Message> dispatch, AnnotationDefinition definition)
		{
			if (definition == null)
			{
				// A null result from either the create or the update call counts as a failed save.
				// The generic message is wrapped in an Exception so listeners always receive an
				// Error.
				FailWithError(dispatch, "Sorry something went wrong. The annotation could not be saved.");
				return;
			}
			// The success callback runs before the Succeeded message is dispatched, and it is
			// invoked without a null check, so a null successAction throws here. That exception is
			// caught by Execute and turns the save into a failure after the service call already
			// went through.
			_successAction.Invoke(definition);
			dispatch(new SaveAnnotationDefinitionSucceeded(definition));
		}

		private void FailWithError(Action<Message> dispatch, string errorMessage)
		{
			FailWithException(dispatch, new Exception(errorMessage));
		}

		private void FailWithException(Action<Message> dispatch, Exception exception)
		{
			// The fail callback is invoked without a null check. If it is null this throws from
			// inside the catch block of Execute, so the Failed message is never dispatched and the
			// exception escapes Execute.
			_failAction.Invoke(exception);
			dispatch(new SaveAnnotationDefinitionFailed(_projectId, _groupId, exception));
		}
	}
}
