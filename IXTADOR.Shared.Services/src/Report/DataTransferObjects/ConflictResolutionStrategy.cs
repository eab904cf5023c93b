/*
 * Lists the ways to handle a clash with existing data, with None as the zero default.
 */
using System.ComponentModel.DataAnnotations;

namespace IXTADOR.Shared.Services.Report.DataTransferObjects
{
    public enum ConflictResolutionStrategy
    {
        None = 0,
        OverrideExisting = 1,
        KeepExisting = 2,
        CreateNew = 3,
    }
}
