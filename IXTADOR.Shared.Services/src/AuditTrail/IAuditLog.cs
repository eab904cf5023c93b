/*
 * Read-only view of one audit entry: the user, the date, which Sensor, what activity and a
 * message.
 */
using System;

namespace IXTADOR.Shared.Services.AuditTrail
{
    public interface IAuditLog
    {
        string User { get; }

        DateTime Date { get; }

        Sensor Sensor { get; }

        string Activity { get; }

        string Message { get; }
    }
}
