/*
 * Carries the full set of offered filters. The reducer replaces its list with it and stamps the
 * change date, and the view model then syncs its collection.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages
{
    public class FiltersChanged : Message
    {
        public const string Type = "FiltersChanged";
        public FiltersChanged(IEnumerable<BoxDisplayFilter> filters) : base(Type)
        {
            this.Filters = filters;
        }

        public IEnumerable<BoxDisplayFilter> Filters { get; }
    }
}
