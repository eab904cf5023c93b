/*
 * An observable fraction: a numerator and an optional denominator, which may be null.
 */
using System.ComponentModel;

namespace Mitatix.App.Common.UserControls
{
    public interface IFractionData : INotifyPropertyChanged
    {
        int Numerator { get; }
        int? Denominator { get; }
    }
}
