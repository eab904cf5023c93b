// Stand-in for MvvmCross's MvxNotifyPropertyChanged (MvvmCross is not served by any registry
// here), written from Mitatix.App.Common's calls: RaisePropertyChanged by name, by the calling member's name and
// by a property expression, RaiseAllPropertiesChanged, and the Dispatcher property.
// PropertyChanged is raised at once on the calling thread (there are no views to marshal for).
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The main-thread dispatcher constructed last (MvxSingleton).</summary>
        public IMvxMainThreadDispatcher Dispatcher => MvxSingleton<IMvxMainThreadDispatcher>.Instance;

        public void RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
        }

        /// <summary>Raises for the member that the expression reads, as in () => Name.</summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            if (!(body is MemberExpression member))
            {
                throw new ArgumentException("The expression must read a property, as in () => Name.", nameof(property));
            }
            RaisePropertyChanged(member.Member.Name);
        }

        /// <summary>An empty property name tells listeners that every property changed.</summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(string.Empty);
        }
    }
}
