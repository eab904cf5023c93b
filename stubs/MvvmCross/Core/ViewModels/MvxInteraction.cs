// Stand-in for MvvmCross's interactions (MvvmCross is not served by any registry here): a view
// model raises a request with a value; whoever listens to Requested (a view, here none) gets it.
using System;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxInteraction<T>
    {
        event EventHandler<T> Requested;
    }

    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<T> Requested;

        public void Raise(T request)
        {
            Requested?.Invoke(this, request);
        }
    }
}
