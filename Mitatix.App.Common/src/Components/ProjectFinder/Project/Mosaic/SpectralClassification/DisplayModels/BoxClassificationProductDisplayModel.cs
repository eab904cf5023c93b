/*
 * Holds a named entry whose product list is filled on construction with a new mineral-map item
 * followed by a new mineral-report item.
 */
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
	public class BoxClassificationProductDisplayModel : MvxNotifyPropertyChanged
	{
		public ObservableCollection<ClassificationProductDisplayModel> Products { get; } = new ObservableCollection<ClassificationProductDisplayModel>();

		public BoxClassificationProductDisplayModel(string name)
		{
			Name = name;
			// Each static getter builds a new object, so every box gets its own product items and
			// its own selection state.
			Products.Add(ClassificationProductDisplayModel.MineralMap);
			Products.Add(ClassificationProductDisplayModel.MineralReport);
		}

		public string Name { get; }
	}
}
