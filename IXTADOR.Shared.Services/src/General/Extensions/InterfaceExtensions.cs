/*
 * Copies, converts and compares objects through reflection over public instance properties.
 * CloneByReference, Fill and both Convert and UnsafeConvert overloads share one copy rule. Each
 * readable source property is written to a writable target property with the same name and exactly
 * the same type. Values are assigned, not deep-copied, and names or types that do not match are
 * skipped silently. CloneJson instead makes a copy by round-tripping through Json.NET.
 * ChangedProperties and DidPropertyChange pair properties the same way and judge equality through
 * AreValuesEqual.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.General.Parsing;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class InterfaceExtensions
    {
        public static T CloneByReference<T>(this T obj) where T : new()
        {
            if (obj == null)
            {
                return default(T);
            }

            T copy = new T();

            // Properties come from obj's runtime type, so a derived instance can offer extra
            // properties; only those that the new T also declares are written.
            foreach (var property in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead)
                {
                    var value = property.GetValue(obj, null);
                    var propertyName = property.Name;
                    var prop = copy.GetType().GetProperty(propertyName);
                    // The type must match exactly, so an int source is not written to a long or
                    // object target. Reference values end up shared between obj and the copy.
                    if (prop != null && prop.CanWrite && prop.PropertyType == property.PropertyType)
                    {
                        prop.SetValue(copy, value, null);
                    }
                }
            }

            return copy;
        }

        public static T CloneJson<T>(this T source) where T : new()
        {
            if (source == null)
            {
                return default(T);
            }

            // Only the converter list is taken from the shared response settings; every other
            // serializer option stays at its default in both directions.
            var settings = new JsonSerializerSettings
            {
                Converters = JsonSerializerSettingOptions.JsonResponseDeserializeSettings.Converters
            };

            // Serializing and then deserializing builds a new object graph, so only members that
            // Json.NET both writes and reads carry over; the rest keep the values a freshly built
            // T has.
            return JsonConvert.DeserializeObject<T>(
              JsonConvert.SerializeObject(source, settings), settings);
        }

        /// <summary>
        /// Fill overwrites matching properties on an existing obj instead of creating one; names
        /// are read from source's runtime type and looked up on obj's runtime type.
        /// </summary>
        public static void Fill<T, IT>(this T obj, IT source) where T : IT
        {
            foreach (var property in source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead)
                {
                    var value = property.GetValue(source, null);
                    var propertyName = property.Name;
                    var prop = obj.GetType().GetProperty(propertyName);
                    if (prop != null && prop.CanWrite && prop.PropertyType == property.PropertyType)
                    {
                        prop.SetValue(obj, value, null);
                    }
                }
            }
        }

        /// <summary>
        /// The T : IT constraint makes the result usable as IT. Properties are taken from obj's
        /// runtime type, so members beyond IT are copied whenever T declares them too.
        /// </summary>
        public static T Convert<T, IT>(this IT obj) where T : IT, new()
        {
            T copy = new T();

            foreach (var property in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead)
                {
                    var value = property.GetValue(obj, null);
                    var propertyName = property.Name;
                    var prop = copy.GetType().GetProperty(propertyName);
                    if (prop != null && prop.CanWrite && prop.PropertyType == property.PropertyType)
                    {
                        prop.SetValue(copy, value, null);
                    }
                }
            }

            return copy;
        }

        public static T Convert<T, IT>(this IT obj, Func<T> predicate) where T : IT
        {
            // The factory supplies the target instance, so T needs no parameterless constructor;
            // values the factory sets stay unless a matching property overwrites them.
            T copy = predicate();
            foreach (var property in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead)
                {
                    var value = property.GetValue(obj, null);
                    var propertyName = property.Name;
                    var prop = copy.GetType().GetProperty(propertyName);
                    if (prop != null && prop.CanWrite && prop.PropertyType == property.PropertyType)
                    {
                        prop.SetValue(copy, value, null);
                    }
                }
            }

            return copy;
        }

        /// <summary>
        /// No relation between obj and T is required, but obj must not be null, since GetType on
        /// null throws.
        /// </summary>
        public static T UnsafeConvert<T>(this object obj, bool camelCase = false) where T : new()
        {
            T copy = new T();
            foreach (var property in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead)
                {
                    var value = property.GetValue(obj, null);
                    var propertyName = property.Name;
                    var prop = copy.GetType().GetProperty(propertyName);
                    // With camelCase set, a name with no exact match is tried again in its
                    // ToCamelCase form; an exact match always wins.
                    if (camelCase && prop == null)
                    {
                        prop = copy.GetType().GetProperty(propertyName.ToCamelCase());
                    }
                    if (prop != null && prop.CanWrite && prop.PropertyType == property.PropertyType)
                    {
                        prop.SetValue(copy, value, null);
                    }
                }
            }

            return copy;
        }

        public static T UnsafeConvert<T>(this object obj, Func<T> predicate, bool camelCase = false)
            where T : class
        {
            T copy = predicate();
            foreach (var property in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead)
                {
                    var value = property.GetValue(obj, null);
                    var propertyName = property.Name;
                    var prop = copy.GetType().GetProperty(propertyName);
                    if (camelCase && prop == null)
                    {
                        prop = copy.GetType().GetProperty(propertyName.ToCamelCase());
                    }
                    if (prop != null && prop.CanWrite && prop.PropertyType == property.PropertyType)
                    {
                        prop.SetValue(copy, value, null);
                    }
                }
            }

            return copy;
        }

        /// <summary>
        /// Each tuple holds the property name, obj1's value and the declared type; properties
        /// missing on obj2 or typed differently are never reported.
        /// </summary>
        public static List<Tuple<string, object, Type>> ChangedProperties<T, IT>(this T obj1, IT obj2) where T : IT
        {
            var changedProperties = new List<Tuple<string, object, Type>>();

            Type type1 = obj1.GetType();
            Type type2 = obj2.GetType();

            foreach (PropertyInfo obj1Prop in type1.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (obj1Prop.CanRead)
                {
                    object obj1Value = obj1Prop.GetValue(obj1);

                    PropertyInfo obj2Prop = type2.GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(p => p.Name == obj1Prop.Name);

                    if (obj2Prop != null && obj2Prop.CanRead && obj2Prop.PropertyType == obj1Prop.PropertyType)
                    {
                        object obj2Value = obj2Prop.GetValue(obj2);

                        // Vergleiche die Werte direkt ohne Serialisierung
                        if (!AreValuesEqual(obj1Value, obj2Value, obj1Prop.PropertyType))
                        {
                            changedProperties.Add(new Tuple<string, object, Type>(obj1Prop.Name, obj1Value, obj1Prop.PropertyType));
                        }
                    }
                }
            }

            return changedProperties;
        }

        public static bool DidPropertyChange<T, IT>(this T obj1, IT obj2) where T : IT
        {
            // Two nulls count as unchanged and exactly one null as changed; otherwise the loop
            // below stops at the first property that differs.
            if (obj1 == null || obj2 == null)
            {
                return !Equals(obj1, obj2);
            }

            Type type1 = obj1.GetType();
            Type type2 = obj2.GetType();

            foreach (PropertyInfo obj1Prop in type1.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (obj1Prop.CanRead)
                {
                    object obj1Value = obj1Prop.GetValue(obj1);

                    PropertyInfo obj2Prop = type2.GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(p => p.Name == obj1Prop.Name);

                    if (obj2Prop != null && obj2Prop.CanRead && obj2Prop.PropertyType == obj1Prop.PropertyType)
                    {
                        object obj2Value = obj2Prop.GetValue(obj2);

                        // Vergleiche die Werte direkt ohne Serialisierung
                        if (!AreValuesEqual(obj1Value, obj2Value, obj1Prop.PropertyType))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Doubles are compared with a tolerance. Two enumerables are compared element by element,
        /// in order, with Equals, so doubles inside collections must match exactly and strings
        /// compare character by character. Everything else falls back to object.Equals, which also
        /// handles null on either side.
        /// </summary>
        private static bool AreValuesEqual(object obj1Value, object obj2Value, Type propertyType)
        {
            if (obj1Value is double d1 && obj2Value is double d2)
            {
                // Besondere Behandlung für double-Werte
                const double epsilon = 0.0001;
                // The 0.0001 tolerance is inclusive, so 1.00005 and 1.0 count as equal; NaN
                // against NaN gives false because their difference is NaN.
                return Math.Abs(d1 - d2) <= epsilon;
            }
            else if (obj1Value is IEnumerable enumerable1 && obj2Value is IEnumerable enumerable2)
            {
                // Vergleiche IEnumerable Werte
                return enumerable1.Cast<object>().SequenceEqual(enumerable2.Cast<object>());
            }
            else
            {
                // Standardvergleich für andere Typen
                return Equals(obj1Value, obj2Value);
            }
        }
    }
}
