// Stand-in for Nancy's DynamicDictionaryValue, written from its callers in Mitatix.App.SPA.Host: one
// text value (or none) from a route or a form, cast to what the caller asks: string as it is,
// numbers and other primitives in the invariant culture (text that is not a number throws a
// FormatException), enums by name or number, nullable types to null when there is no value.
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;

namespace Nancy
{
    internal sealed class DynamicDictionaryValue : DynamicObject
    {
        private readonly string _value;

        internal DynamicDictionaryValue(string value)
        {
            _value = value;
        }

        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            if (_value == null)
            {
                result = null;
                return !binder.Type.IsValueType || Nullable.GetUnderlyingType(binder.Type) != null;
            }

            result = ConvertTo(_value, binder.Type);
            return true;
        }

        internal static object ConvertTo(string value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string) || target == typeof(object))
            {
                return value;
            }

            if (target.IsEnum)
            {
                return Enum.Parse(target, value, true);
            }

            if (typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }

            return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(value);
        }

        public override string ToString() => _value;
    }
}
