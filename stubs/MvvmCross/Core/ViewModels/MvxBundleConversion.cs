// Part of the stand-in for MvvmCross (not served by any registry here): turns ShowViewModel's
// parameter object into a bundle, and a bundle back into the arguments of a view model's Init.
// A string, number, bool or enum parameter is read from the entry of its own name (a missing entry
// gives the parameter's default); any other parameter of an Init that takes only it is a new object
// whose writable properties are read from the entries of their names, and of an Init that takes
// several is null (such an Init is also called by its view model's factory, with its own values).
// Values are written and read in the invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Core.ViewModels
{
    internal static class MvxBundleConversion
    {
        public static MvxBundle ToBundle(object parameterValuesObject)
        {
            if (parameterValuesObject == null || parameterValuesObject is MvxBundle)
            {
                return (MvxBundle)parameterValuesObject;
            }

            var bundle = new MvxBundle();
            foreach (var property in parameterValuesObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    bundle.Data[property.Name] = Convert.ToString(property.GetValue(parameterValuesObject), CultureInfo.InvariantCulture);
                }
            }
            return bundle;
        }

        public static object ReadParameter(IDictionary<string, string> values, ParameterInfo parameter)
        {
            if (IsSimple(parameter.ParameterType))
            {
                return values.TryGetValue(parameter.Name, out var text)
                    ? FromText(text, parameter.ParameterType)
                    : parameter.HasDefaultValue ? parameter.DefaultValue : DefaultOf(parameter.ParameterType);
            }

            if (((MethodBase)parameter.Member).GetParameters().Length > 1)
            {
                return parameter.HasDefaultValue ? parameter.DefaultValue : null;
            }

            var result = Activator.CreateInstance(parameter.ParameterType);
            var properties = parameter.ParameterType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType));
            foreach (var property in properties)
            {
                if (values.TryGetValue(property.Name, out var text))
                {
                    property.SetValue(result, FromText(text, property.PropertyType));
                }
            }
            return result;
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(string) || type.IsPrimitive || type.IsEnum;
        }

        private static object FromText(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }
                type = underlying;
            }

            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static object DefaultOf(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
