/*
 * Abstract holder for a list of report compositions, where each subclass supplies ObjectType for
 * polymorphic JSON.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General.Parsing;

namespace IXTADOR.Shared.Services.Report;

public abstract class ReportConstruction : IPolymorphicJsonObject
{
    public List<ReportComposition> Reports { get; set; }

    public abstract string ObjectType { get; set; }
}
