/*
 * A sort header that cycles between unsorted, ascending and descending. Each OrderBy execution
 * flips the direction, raises change events for the three flag properties, then calls whichever
 * callback the constructor received. Clear returns the header to unsorted and calls no callback.
 * OrderByProperties only holds a key selector.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels
{
	public class SortHeaderModel : INotifyPropertyChanged
	{
		private readonly Action<bool> _execute;
		private readonly Action<SortHeaderModel, bool> _execute2; // Context , ASC/DESC
		private bool? _ascending;

		public SortHeaderModel(Action<bool> execute)
		{
			_execute = execute;
		}

		public SortHeaderModel(Action<SortHeaderModel, bool> execute)
		{
			_execute2 = execute;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void Clear()
		{
			_ascending = null;
			NotifySortHasChanged();
		}

		/// <summary>
		/// The first press gives ascending (null to true), and each later press flips the
		/// direction. Listeners are notified before the callback runs, so bound flags already show
		/// the new direction.
		/// </summary>
		private void HandleOrderByCommand()
		{
			if (_ascending.HasValue)
			{
				_ascending = !_ascending.Value;
			}
			else
			{
				_ascending = true;
			}
			NotifySortHasChanged();
			// Each constructor sets only one of the two delegates, so exactly one of these two
			// calls runs.
			_execute?.Invoke(_ascending.Value);
			_execute2?.Invoke(this, _ascending.Value);
		}

		/// <summary>
		/// A new command is created every time this property is read.
		/// </summary>
		public ICommand OrderBy => new MvxCommand(HandleOrderByCommand);

		private void NotifySortHasChanged()
		{
			NotifyPropertyChanged(nameof(Unsorted));
			NotifyPropertyChanged(nameof(IsAscending));
			NotifyPropertyChanged(nameof(IsDescending));
		}
		public bool Unsorted => !_ascending.HasValue;
		public bool IsAscending => _ascending.HasValue && _ascending.Value;
		public bool IsDescending => _ascending.HasValue && _ascending.Value == false;
	}

	public class OrderByProperties<T>
	{
		public OrderByProperties(Func<T, object> sortProperty)
		{
			SortProperty = sortProperty;
		}
		public Func<T, object> SortProperty { get; set; }
	}
}
