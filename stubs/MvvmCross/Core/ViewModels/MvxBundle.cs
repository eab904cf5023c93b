// Stand-in for MvvmCross's MvxBundle (MvvmCross is not served by any registry here): the string
// parameters that Mitatix.App.Common builds (new MvxBundle(), new MvxBundle(dictionary), bundle.Data.Add(...)) and
// hands to a view model's Init methods through a request. Keys are matched ignoring case.
using System;
using System.Collections.Generic;

namespace MvvmCross.Core.ViewModels
{
    public class MvxBundle
    {
        public MvxBundle() : this(null)
        {
        }

        public MvxBundle(IDictionary<string, string> data)
        {
            Data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (data != null)
            {
                foreach (var entry in data)
                {
                    Data[entry.Key] = entry.Value;
                }
            }
        }

        public IDictionary<string, string> Data { get; }
    }
}
