/*
 * Exposes the reflection attribute lookup for fields as an extension method, passing the type
 * filter and inherit flag through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class FieldInfoExtensions
    {
        public static IEnumerable<Attribute> GetCustomAttributes(this FieldInfo field, Type attributeType,
            bool inherit)
        {
            return CustomAttributeExtensions.GetCustomAttributes(field, attributeType, inherit);
        }
    }
}
