/*
 * Screen view model that lists report entries and keeps one of them selected. Start loads the
 * masking report view model through the MvvmCross loader, adds it to Items, and selects the first
 * item if nothing is selected yet. Changing the selection deselects the previous item and removes
 * it as a child before the new item is marked selected and added as a child. The finalizer runs
 * the same release step for whatever item is selected at that time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services.General;
using Mitatix.App.Common.Components.Reports.ReportItems;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using ReportItem = Mitatix.App.Common.Components.Reports.ReportItems.ReportItem;

namespace Mitatix.App.Common.Components.Reports
{
	public class ReportsViewModel : MvxComponent<AppState>
	{
		private IMvxViewModelLoader _loader;
		private ReportItem _selectedItem;

		/// <summary>
		/// True when at least one item passes its permission check, and false while Items is empty.
		/// </summary>
		public bool HasReports => Items.Any(x => x.CanShowReport);

		public MvxObservableCollection<ReportItem> Items { get; } = new MvxObservableCollection<ReportItem>();
		
		public ReportsViewModel(IStore<AppState> store, IMvxViewModelLoader loader) : base(store)
		{
			_loader = loader;
		}

		public ICommand HomeCommand => new MvxCommand(Home);

		private void Home()
		{
			Close(this);
		}

		public override void Start()
		{
			base.Start();

		    var maskingReport = _loader.LoadViewModel(new MvxViewModelRequest<MaskerReportViewModel>(new MvxBundle(new Dictionary<string, string>()), null), null) as MaskerReportViewModel;
            Items.Add(maskingReport);

			// A selection that already exists is kept; the first item is chosen only when none is
			// set.
			if (SelectedItem == null)
			{
				SelectedItem = Items.FirstOrDefault();
			}
		}

		public override Task Initialize()
		{
			return base.Initialize();
		}

		public override void ViewDisappeared()
		{
			base.ViewDisappeared();
		}

		~ReportsViewModel()
		{
			Dispose();
		}

		/// <summary>
		/// Runs on every selection change and from the finalizer. When nothing is selected it only
		/// sets the field to null.
		/// </summary>
		private void Dispose()
		{
			if (_selectedItem != null)
			{
				_selectedItem.IsSelected = false;
				RemoveChild(_selectedItem);
			}

			_selectedItem = null;
		}


		public ReportItem SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (Equals(_selectedItem, value))
				{
					return;
				}

				// The previous item is released before the new one is stored, so at most one item
				// carries IsSelected from this setter.
				Dispose();

				_selectedItem = value;
				RaisePropertyChanged(() => SelectedItem);
				_selectedItem.IsSelected = true;
				AddChild(_selectedItem);
			}
		}

		/// <summary>
		/// Nothing at the screen level reads state. MaskerReportViewModel overrides Update for its
		/// own data.
		/// </summary>
		protected override void Update(AppState state)
		{
		}
	}
}
