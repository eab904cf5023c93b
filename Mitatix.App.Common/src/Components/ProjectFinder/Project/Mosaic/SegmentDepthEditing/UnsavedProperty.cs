/*
 * Holds one changed property as a name and the text of its value for display. Each setter raises a
 * change notification only when the new string differs ordinally from the old one, with null
 * treated as a distinct value.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class UnsavedProperty : MvxViewModel
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value))
                    return;

                _name = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                RaisePropertyChanged(() => Name);
            }
        }

        private string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                if (string.Equals(_value, value))
                    return;
               
                _value = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                RaisePropertyChanged(() => Value);
            }
        }
    }
}
