/*
 * Backs a developer screen whose commands close the screen, start the colour palette export, throw
 * a test crash, dispatch test messages for the update flow and drive a sortable profiler report
 * built from MeasureTime. The report has no stored copy: each read of ProfilerReportData asks
 * MeasureTime for fresh data ordered by the current sort field and direction, and the commands
 * raise property-changed on it so bound views read it again. Update ignores the store state, so
 * nothing here reacts to the store.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.Authentication;
using Mitatix.App.Common.Components.Developer.Actions;
using Mitatix.App.Common.Components.Update.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.Profiler;
using static IXTADOR.Shared.Services.Profiler.MeasureTime;

namespace Mitatix.App.Common.Components.Developer
{
	public class DeveloperViewModel : MvxComponent<AppState>
	{
		private IAuthenticationContext _authenticationContext;
		/// <summary>
		/// Holds the enum's default value until Sort first runs, with ascending order.
		/// </summary>
		private SortField _currentSortField;

		/// <summary>
		/// Each command property builds a new MvxCommand on every read.
		/// </summary>
		public ICommand HomeCommand => new MvxCommand(Home);

		private void Home()
		{
			Close(this);
		}

		public ICommand ExportColorPalettes => new MvxCommand(ExportColorPalettesHandler);

		private bool _isAscending = true;

		public DeveloperViewModel(IStore<AppState> store, IAuthenticationContext authenticationContext) : base(store)
		{
			_authenticationContext = authenticationContext;
		}
	    protected override void Update(AppState state)
	    {
	      
	    }

        private void ExportColorPalettesHandler()
        {
            Dispatch(new ExportColourPalettesAsJson());
        }

        public ICommand CrashAppCommand => new MvxCommand(CrashAppCommandHandler);

		/// <summary>
		/// The thrown exception wraps an ArgumentException as its inner exception and is not caught
		/// here, so it propagates out of the command.
		/// </summary>
		private void CrashAppCommandHandler()
		{
			try
			{
				throw new ArgumentException("Inner Exception Test");
			}
			catch (Exception ex)
			{
				throw new Exception("CrashAppCommandHandler", ex);
			}
		}

		public ICommand ClearProfilerReportCommand => new MvxCommand(() =>
		{
			MeasureTime.Clear();
			RaisePropertyChanged(() => ProfilerReportData);
		});

		public ICommand RefreshProfilerReportCommand => new MvxCommand(() =>
		{
			RaisePropertyChanged(() => ProfilerReportData);
		});

		public ICommand SortByNameCommand => new MvxCommand(() => Sort(SortField.Name));
		public ICommand SortByTotalCommand => new MvxCommand(() => Sort(SortField.Total));
		public ICommand SortByCountCommand => new MvxCommand(() => Sort(SortField.Count));
		public ICommand SortByAverageCommand => new MvxCommand(() => Sort(SortField.Average));
		public ICommand SortByMaxCommand => new MvxCommand(() => Sort(SortField.Max));
		public ICommand SortByMinCommand => new MvxCommand(() => Sort(SortField.Min));

		/// <summary>
		/// Choosing the current field again flips the direction, and choosing another field
		/// switches to it in ascending order; for example, Total, Total, Count gives Total
		/// ascending, then Total descending, then Count ascending.
		/// </summary>
		private void Sort(SortField sortField)
		{
			if (_currentSortField == sortField)
			{
				_isAscending = !_isAscending;
			}
			else
			{
				_currentSortField = sortField;
				_isAscending = true;
			}

			RaisePropertyChanged(() => ProfilerReportData);
		}

		/// <summary>
		/// A new collection is built on every get, so a view only sees new data when it reads the
		/// property again after a raised change.
		/// </summary>
		public ObservableCollection<TimeMeasurementReport> ProfilerReportData => new ObservableCollection<TimeMeasurementReport>(MeasureTime.GetReportData(_currentSortField, _isAscending));


		public ICommand SetUpdateAvailableDebugTestCommand => new MvxCommand(SetUpdateAvailableDebugTestCommandHandler);
		private void SetUpdateAvailableDebugTestCommandHandler()
		{
			Dispatch(new SetUpdateAvailableDebugTestMessage());
		}

		public ICommand SetUpdateDownloadingDebugTestCommand => new MvxCommand(SetUpdateDownloadingDebugTestCommandHandler);
		private void SetUpdateDownloadingDebugTestCommandHandler()
		{
			Dispatch(new SetUpdateDownloadingDebugTestMessage());
		}

		public ICommand SetUpdateDownloadSuccessDebugTestCommand => new MvxCommand(SetUpdateDownloadSuccessDebugTestCommandHandler);
		private void SetUpdateDownloadSuccessDebugTestCommandHandler()
		{
			Dispatch(new SetUpdateDownloadSuccessDebugTestMessage());
		}

		public ICommand SetUpdateDownloadErrorDebugTestCommand => new MvxCommand(SetUpdateDownloadErrorDebugTestCommandHandler);



		private void SetUpdateDownloadErrorDebugTestCommandHandler()
		{
			// The error message carries a newly made exception so the error path has something to
			// report.
			Dispatch(new SetUpdateDownloadErrorDebugTestMessage(new Exception("Test exception")));
		}

		public ICommand SetAppUpdatedDebugTestCommand => new MvxCommand(SetAppUpdatedDebugTestCommandHandler);
		private void SetAppUpdatedDebugTestCommandHandler()
		{
			Dispatch(new SetFirstLaunchAfterUpdateFlagDebugMessage());
		}

	}
}
