/*
 * Does reflection lookups over TypeInfo's declared members by climbing from a type through each
 * BaseType until null. It finds and collects properties, fields and constructors, filtering by
 * binding flags through IsMatch and IsConstructorMatch. It also checks instance and assignability
 * with open generic definitions allowed. Single lookups stop at the first level that has a match,
 * so a derived declaration is found before a base one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace IXTADOR.Shared.Services.General.Extensions;

public static class TypeExtensions
{
    /// <summary>
    /// Declared lookups include non-public and static members; null is returned when no level
    /// declares the name.
    /// </summary>
    public static PropertyInfo GetProperty(this Type type, string propertyName)
    {
        while (type != null)
        {
            var propertyInfo = type.GetTypeInfo().GetDeclaredProperty(propertyName);
            if (propertyInfo != null)
                return propertyInfo;

            type = type.GetTypeInfo().BaseType;
        }

        return null;
    }

    /// <summary>
    /// Gathers declared properties from every level of the hierarchy; HashSet enumeration order is
    /// not defined, so callers should not rely on declaration order.
    /// </summary>
    public static IEnumerable<PropertyInfo> GetProperties(this Type type)
    {
        var props = new HashSet<PropertyInfo>();

        while (type != null)
        {
            foreach (var prop in type.GetTypeInfo().DeclaredProperties)
            {
                if (!props.Contains(prop))
                    props.Add(prop);
            }

            type = type.GetTypeInfo().BaseType;
        }

        return props;
    }
    /// <summary>
    /// Same walk as GetProperties, keeping only properties that IsMatch accepts for the flags.
    /// </summary>
    public static HashSet<PropertyInfo> GetProperties(this Type type, BindingFlags bindingFlags)
    {
        var props = new HashSet<PropertyInfo>();

        while (type != null)
        {
            foreach (var prop in type.GetTypeInfo().DeclaredProperties)
            {
                if (IsMatch(prop, bindingFlags) && !props.Contains(prop))
                    props.Add(prop);
            }

            type = type.GetTypeInfo().BaseType;
        }

        return props;
    }
    /// <summary>
    /// Collects declared fields from each level, including non-public ones and compiler-generated
    /// backing fields of auto-properties.
    /// </summary>
    public static IEnumerable<FieldInfo> GetFields(this Type type)
    {
        var props = new HashSet<FieldInfo>();

        while (type != null)
        {
            foreach (var prop in type.GetTypeInfo().DeclaredFields)
            {
                if (!props.Contains(prop))
                    props.Add(prop);
            }

            type = type.GetTypeInfo().BaseType;
        }

        return props;
    }

    /// <summary>
    /// Field counterpart of the filtered GetProperties, using the FieldInfo overload of IsMatch.
    /// </summary>
    public static HashSet<FieldInfo> GetFields(this Type type, BindingFlags bindingFlags)
    {
        var props = new HashSet<FieldInfo>();

        while (type != null)
        {
            foreach (var prop in type.GetTypeInfo().DeclaredFields)
            {
                if (IsMatch(prop, bindingFlags) && !props.Contains(prop))
                    props.Add(prop);
            }

            type = type.GetTypeInfo().BaseType;
        }

        return props;
    }
    /// <summary>
    /// Passing both Public and NonPublic matches either visibility; passing both Instance and
    /// Static matches nothing. The getter decides, or the setter when there is no getter.
    /// </summary>
    static bool IsMatch(PropertyInfo prop, BindingFlags bindingFlags)
    {
        // When both accessors exist the getter decides, e.g. a public getter with a private setter
        // counts as Public.
        var method = prop.GetMethod ?? prop.SetMethod;
        // With neither Public nor NonPublic in the flags the visibility check is skipped, so both
        // visibilities pass.
        if ((bindingFlags & (BindingFlags.Public | BindingFlags.NonPublic)) != 0 && (bindingFlags & (method.IsPublic ? BindingFlags.Public : BindingFlags.NonPublic)) == 0) return false;
        // Likewise, with neither Instance nor Static set, static and instance members both pass.
        if ((bindingFlags & BindingFlags.Instance) != 0 && method.IsStatic) return false;
        if ((bindingFlags & BindingFlags.Static) != 0 && !method.IsStatic) return false;

        return true;
    }
    static bool IsMatch(FieldInfo field, BindingFlags bindingFlags)
    {
        // Same flag rules as the property overload, applied to the field itself; e.g. Public |
        // Instance rejects a private instance field.
        if ((bindingFlags & (BindingFlags.Public | BindingFlags.NonPublic)) != 0 && (bindingFlags & (field.IsPublic ? BindingFlags.Public : BindingFlags.NonPublic)) == 0) return false;
        if ((bindingFlags & BindingFlags.Instance) != 0 && field.IsStatic) return false;
        if ((bindingFlags & BindingFlags.Static) != 0 && !field.IsStatic) return false;

        return true;
    }

    /// <summary>
    /// Checks whether type is, derives from or implements genericType, where an open definition
    /// matches any construction of it: List&lt;int&gt; passes for both List&lt;&gt; and
    /// IEnumerable&lt;&gt;.
    /// </summary>
    public static bool IsInstanceOf(this Type type, Type genericType)
    {
        if (type == null || genericType == null)
            return false;

        // Exact type match
        if (type == genericType)
            return true;

        // Handle generic type definitions
        if (genericType.GetTypeInfo().IsGenericTypeDefinition)
        {
            // Dictionary<string,int> matches Dictionary<,> here because its generic definition is
            // that type.
            if (type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition() == genericType)
                return true;
        }
        else if (type == genericType)
        {
            return true;
        }

        // Check implemented interfaces
        foreach (var iface in type.GetTypeInfo().ImplementedInterfaces)
        {
            // An interface matches either by its generic definition or exactly.
            if (iface.GetTypeInfo().IsGenericType && iface.GetGenericTypeDefinition() == genericType)
                return true;
            if (iface == genericType)
                return true;
        }

        // Recursively check the base type
        var baseType = type.GetTypeInfo().BaseType;
        // Base classes go through the same checks, up the chain until BaseType is null.
        return baseType != null && IsInstanceOf(baseType, genericType);
    }

    /// <summary>
    /// Answers whether a value of otherType can be stored in type, by its own rules: arrays need
    /// equal rank and assignable element types, Nullable&lt;T&gt; is unwrapped on either side, and
    /// an open generic type accepts its constructions and implementers.
    /// </summary>
    public static bool IsAssignableFrom(this Type type, Type otherType)
    {
        if (type == null || otherType == null)
            return false;

        if (type == otherType)
            return true;

        if (type.IsArray && otherType.IsArray)
        {
            // int[] and int[,] differ in rank and fail before element types are compared.
            if (type.GetArrayRank() != otherType.GetArrayRank())
                return false;

            return IsAssignableFrom(type.GetElementType(), otherType.GetElementType());
        }

        // Handle nullable types
        var typeInfo = type.GetTypeInfo();
        var otherTypeInfo = otherType.GetTypeInfo();

        // Because both sides unwrap, this method treats int and int? as assignable in both
        // directions.
        if (typeInfo.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            // If the target type is Nullable<T>, check if otherType can be assigned to T
            return IsAssignableFrom(type.GenericTypeArguments[0], otherType);
        }

        if (otherTypeInfo.IsGenericType && otherType.GetGenericTypeDefinition() == typeof(Nullable<>))
        {
            // If the source type is Nullable<T>, check if T can be assigned to type
            return IsAssignableFrom(type, otherType.GetTypeInfo().GenericTypeArguments[0]);
        }

        // Walk through the inheritance chain of otherType
        for (var current = otherType; current != null; current = current.GetTypeInfo().BaseType)
        {
            if (current == type)
                return true;

            foreach (var implementedInterface in current.GetTypeInfo().ImplementedInterfaces)
            {
                if (implementedInterface == type)
                    return true;

                if (typeInfo.IsGenericTypeDefinition && implementedInterface.GetTypeInfo().IsGenericType && implementedInterface.GetGenericTypeDefinition() == type)
                    return true;
            }
        }

        // Handle generic constraints
        if (typeInfo.IsGenericTypeDefinition && otherTypeInfo.IsGenericType)
            return otherType.GetGenericTypeDefinition() == type;

        // Check if the current type (this) is an interface and otherType implements it
        if (typeInfo.IsInterface)
        {
            // Each interface of otherType goes back through the whole method, so the array,
            // Nullable and generic rules apply to it too.
            foreach (var implementedInterface in otherTypeInfo.ImplementedInterfaces)
            {
                if (IsAssignableFrom(type, implementedInterface))
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Finds a public declared constructor whose parameter types equal types exactly and in order;
    /// no conversions apply, so typeof(string) does not match an object parameter, and an empty
    /// array finds a public parameterless constructor.
    /// </summary>
    public static ConstructorInfo GetConstructor(this Type? type, params Type[] types)
    {
        if (type == null)
            return null;

        var typeInfo = type.GetTypeInfo();

        // Find a public constructor that matches the parameter types
        foreach (var constructor in typeInfo.DeclaredConstructors)
        {
            if (constructor.IsPublic)
            {
                var parameters = constructor.GetParameters();

                // Check if the number of parameters matches
                if (parameters.Length == types.Length)
                {
                    var match = true;

                    for (var i = 0; i < parameters.Length; i++)
                    {
                        // Check if parameter types match exactly
                        if (parameters[i].ParameterType != types[i])
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                        return constructor;
                }
            }
        }

        // Recursively check the base type
        var baseType = typeInfo.BaseType;
        // When nothing declared matches, the base type is searched; null comes back once there is
        // no base type.
        return baseType != null ? baseType.GetConstructor(types) : null;
    }
    /// <summary>
    /// Like the overload above, but constructors pass through IsConstructorMatch instead of having
    /// to be public.
    /// </summary>
    public static ConstructorInfo GetConstructor(this Type? type, BindingFlags bindingFlags, params Type[] types)
    {
        if (type == null)
            return null;

        var typeInfo = type.GetTypeInfo();

        // Find a constructor that matches the binding flags and parameter types
        foreach (var constructor in typeInfo.DeclaredConstructors)
        {
            // Check binding flags
            if (IsConstructorMatch(constructor, bindingFlags))
            {
                var parameters = constructor.GetParameters();

                // Check if the number of parameters matches
                if (parameters.Length == types.Length)
                {
                    var match = true;

                    for (var i = 0; i < parameters.Length; i++)
                    {
                        // Check if parameter types match exactly
                        if (parameters[i].ParameterType != types[i])
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                        return constructor;
                }
            }
        }

        // Check the base type if necessary (unless declared only)
        if ((bindingFlags & BindingFlags.DeclaredOnly) == 0)
        {
            var baseType = typeInfo.BaseType;
            return baseType != null ? baseType.GetConstructor(bindingFlags, types) : null;
        }

        return null;
    }

    /// <summary>
    /// Uses the same flag rules as IsMatch.
    /// </summary>
    private static bool IsConstructorMatch(ConstructorInfo constructor, BindingFlags bindingFlags)
    {
        // Check visibility
        if ((bindingFlags & (BindingFlags.Public | BindingFlags.NonPublic)) != 0 && (bindingFlags & (constructor.IsPublic ? BindingFlags.Public : BindingFlags.NonPublic)) == 0)
            return false;

        // Check instance/static
        if ((bindingFlags & BindingFlags.Instance) != 0 && constructor.IsStatic)
            return false;

        if ((bindingFlags & BindingFlags.Static) != 0 && !constructor.IsStatic)
            return false;

        return true;
    }
}
