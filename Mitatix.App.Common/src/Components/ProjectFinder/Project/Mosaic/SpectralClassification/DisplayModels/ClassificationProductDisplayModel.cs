/*
 * Represents one selectable classification product with change-notifying Name and Selected values.
 * Two static getters each return a new instance preset with the mineral map or mineral report
 * name.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
	public class ClassificationProductDisplayModel : MvxNotifyPropertyChanged
	{
		private string _name;
		private bool _selected;

		public const string MineralMapName = "Mineral Map";
		public const string MineralReportName = "Mineral Report";

		// ReSharper disable once ExplicitCallerInfoArgument
		public string Name
		{
			get { return _name; }
			set
			{
				// When the value is unchanged the setter returns early, and neither notification
				// is raised.
				if (string.Equals(_name, value))
				{
					return;
				}
				_name = value;
#pragma warning disable CS0618 // Type or member is obsolete
                // The string overload and the expression overload each raise a change for the same
                // property, so one real change produces two notifications.
                RaisePropertyChanged("Name");
#pragma warning restore CS0618 // Type or member is obsolete
                // ReSharper disable once ExplicitCallerInfoArgument
                RaisePropertyChanged(() => Name);
			}
		}

		public bool Selected
		{
			get { return _selected; }
			set
			{
				if (_selected == value)
				{
					return;
				}
				_selected = value;
#pragma warning disable CS0618 // Type or member is obsolete
                RaisePropertyChanged("Selected");
#pragma warning restore CS0618 // Type or member is obsolete
                RaisePropertyChanged(() => Selected);
			}
		}

		public static ClassificationProductDisplayModel MineralMap
		{
			// A new object is built on every access, so two reads of MineralMap never return the
			// same reference and selecting one leaves the other untouched.
			get { return new ClassificationProductDisplayModel { Name = MineralMapName }; }
		}

		public static ClassificationProductDisplayModel MineralReport
		{
			get { return new ClassificationProductDisplayModel { Name = MineralReportName }; }
		}
	}
}
