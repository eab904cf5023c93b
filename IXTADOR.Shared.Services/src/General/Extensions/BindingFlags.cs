/*
 * Defines bit flags for binding options; every member except Default is one distinct bit, so
 * values combine with OR.
 */
using System;

namespace IXTADOR.Shared.Services.General.Extensions
{
    [Flags]
    public enum BindingFlags
    {
        Default = 0x0,
        IgnoreCase = 0x01,
        DeclaredOnly = 0x02,
        Instance = 0x04,
        Static = 0x08,
        Public = 0x010,
        NonPublic = 0x020,
        FlattenHierarchy = 0x040
    }
}
