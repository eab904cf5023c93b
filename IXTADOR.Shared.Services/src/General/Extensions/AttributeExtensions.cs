/*
 * Returns the first attribute of a requested type declared directly on a member, or null when none
 * matches.
 */
using System;
using System.Reflection;

namespace IXTADOR.Shared.Services.General.Extensions;

public static class AttributeExtensions
{
    public static TAttribute GetCustomAttribute<TAttribute>(this MemberInfo member) where TAttribute : Attribute
    {
        if (member == null)
        {
            throw new ArgumentNullException(nameof(member));
        }

        // Passing false leaves out inherited attributes. The is check also accepts subclasses of
        // TAttribute, so a derived attribute can be the one returned.
        foreach (var attribute in member.GetCustomAttributes(false))
        {
            if (attribute is TAttribute)
            {
                return attribute as TAttribute;
            }
        }

        return default(TAttribute);
    }
}
