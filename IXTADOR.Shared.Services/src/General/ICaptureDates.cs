/*
 * Holds optional oldest and latest timestamps; Duration is read-only, so callers cannot set it.
 */
using System;
namespace IXTADOR.Shared.Services.General
{
    public interface ICaptureDates
    {
        DateTimeOffset? Oldest { get; set; }
        DateTimeOffset? Latest { get; set; }
        TimeSpan? Duration { get; }
    }
}
