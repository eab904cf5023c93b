/*
 * Holds the editable state of one classification mapping as bindable properties. It carries its
 * own id, a collection of editable mineral class mappings, the box, borehole, project and client
 * ids, the sensor id and title, an edited flag and the classification group transfer object. Each
 * setter returns early when the value is equal and otherwise raises a notification.
 */
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
	public class EditableClassificationMapping : MvxNotifyPropertyChanged
	{
		public string _id
		{
			get { return __id; }
			set
			{
				if (string.Equals(__id, value)) return;
				__id = value;
				RaisePropertyChanged(()=> _id);
			}
		}
		private string __id;

		public MvxObservableCollection<EditableMineralClassMappingDisplay> MineralGroup
		{
			get { return mineralGroup; }
			set
			{
				// Adding or removing items in the current collection does not pass through this
				// setter; only assigning a different collection raises this notification.
				if (Equals(mineralGroup, value)) return;
				mineralGroup = value;
				RaisePropertyChanged(()=>MineralGroup);
			}
		}
		private MvxObservableCollection<EditableMineralClassMappingDisplay> mineralGroup;

		public string BoxId
		{
			get { return boxId; }
			set
			{
				if (string.Equals(boxId, value)) return;
				boxId = value;
				RaisePropertyChanged(() => BoxId);
			}
		}
		private string boxId;

		public string BoreholeId
		{
			get { return boreholeId; }
			set
			{
				if (string.Equals(boreholeId, value)) return;
				boreholeId = value;
				RaisePropertyChanged(() => BoreholeId);
			}
		}
		private string boreholeId;

		public string ProjectId
		{
			get { return projectId; }
			set
			{
				if (string.Equals(projectId, value)) return;
				projectId = value;
				RaisePropertyChanged(() => ProjectId);
			}
		}
		private string projectId;

		public string ClientId
		{
			get { return clientId; }
			set
			{
				if (string.Equals(clientId, value)) return;
				clientId = value;
				RaisePropertyChanged(() => ClientId);
			}
		}
		private string clientId;

		public int SensorId
		{
			get { return sensorId; }
			set
			{
				if (sensorId == value) return;
				sensorId = value;
				RaisePropertyChanged(() => SensorId);
			}
		}
		private int sensorId;

		public string SensorTitle
		{
			get { return sensorTitle; }
			set
			{
				if (string.Equals(sensorTitle, value)) return;
				sensorTitle = value;
				RaisePropertyChanged(() => SensorTitle);
			}
		}
		private string sensorTitle;

		/// <summary>
		/// Nothing in this class sets the flag when MineralGroup or other values change, so whoever
		/// edits the mapping has to set it.
		/// </summary>
		public bool ClassificationEdited
		{
			get { return _classificationEdited; }
			set
			{
				if (_classificationEdited == value) return;
				_classificationEdited = value;
				RaisePropertyChanged(() => ClassificationEdited);
			}
		}

		private bool _classificationEdited;

		public ClassificationGroup ClassificationGroup
		{
			get { return _classificationGroup; }
			set
			{
				// Uses the == operator, so whether a replacement notifies depends on how
				// ClassificationGroup defines equality; assigning null over null returns early.
				if (_classificationGroup == value) return;
				_classificationGroup = value;
				RaisePropertyChanged(()=>ClassificationGroup);
			}
		}

		ClassificationGroup _classificationGroup;
	}
}
