/*
 * Property attribute read by CsvConverter: Name replaces the header text, and Order sorts the
 * columns, -1 by default.
 */
using System;

namespace IXTADOR.Shared.Services.Files
{
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public class CsvOption : Attribute
    {
        public CsvOption(string name = null, int order = -1)
        {
            Name = name;
            Order = order;
        }

        public string Name { get; set; }

        public int Order { get; set; }
    }
}
