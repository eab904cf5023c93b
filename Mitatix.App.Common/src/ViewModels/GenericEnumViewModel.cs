/*
 * Wraps an enum value so a list can show it by description or name through the non-generic base
 * type; instances come only from Create because the constructor is private.
 */
using System;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.ViewModels
{
    public abstract class GenericEnumViewModel
    {
        public abstract string Description { get; }

        public abstract string Name { get; }
    }

    public class GenericEnumViewModel<T> : GenericEnumViewModel where T : struct, IComparable, IFormattable
    {
        private Enum _value;

        private GenericEnumViewModel(T value)
        {
            Value = value;
        }

        public T Value
        {
            // The value is kept boxed as Enum so the GetDescription and GetName extensions can run
            // on it; the getter unboxes it back to T.
            get { return (T)(object)_value; }
            set { _value = value as Enum; }
        }

        public override string Description
        {
            get { return _value.GetDescription(); }
        }

        public override string Name
        {
            get { return _value.GetName(); }
        }

        public override string ToString()
        {
            return Name;
        }

        public static GenericEnumViewModel<T> Create(T value)
        {
            return new GenericEnumViewModel<T>(value);
        }
    }
}
