/*
 * Names the two report interval levels, with Project as the zero default.
 */
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report.DataTransferObjects
{
    public enum ReportIntervalLevel
    {
        Project = 0,
        Borehole = 1,
    }
}
