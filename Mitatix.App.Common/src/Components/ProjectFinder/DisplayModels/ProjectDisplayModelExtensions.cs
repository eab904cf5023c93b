/*
 * Filters a project list by text into a new observable collection, leaving the caller's collection
 * unchanged. With null, empty or whitespace text, both overloads return a copy of every item.
 * Otherwise they lower-case the text once and match it, either against name, country name or
 * creation date string, or through a predicate the caller supplies.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.DisplayModels
{
    public static class ProjectDisplayModelExtensions
    {
        public static ObservableCollection<ProjectDisplayModel> Filter(
            this ObservableCollection<ProjectDisplayModel> projects, string filterText)
        {
            if (string.IsNullOrWhiteSpace(filterText))
            {
                return new ObservableCollection<ProjectDisplayModel>(projects);
            }

            filterText = filterText.ToLower();

            // Name and CountryName are lower-cased before matching, but CreationDateString is
            // compared as it is. For example, "NOR" becomes "nor" and keeps a project whose
            // CountryName is "Norway".
            return new ObservableCollection<ProjectDisplayModel>(projects.Where(item =>
                (item.Name != null && item.Name.ToLower().Contains(filterText))
                || (item.CountryName != null && item.CountryName.ToLower().Contains(filterText))
                || item.CreationDateString.Contains(filterText)));
        }

        public static ObservableCollection<ProjectDisplayModel> Filter(
            this ObservableCollection<ProjectDisplayModel> projects, string filterText, Func<ProjectDisplayModel, string, bool> filterFunction)
        {
            if (string.IsNullOrWhiteSpace(filterText))
            {
                return new ObservableCollection<ProjectDisplayModel>(projects);
            }

            filterText = filterText.ToLower();

            // The predicate gets text that is already lower-cased, so to stay case-insensitive it
            // must lower-case the item's side itself.
            return new ObservableCollection<ProjectDisplayModel>(projects.Where(item => filterFunction.Invoke(item, filterText)));
        }
    }
}
