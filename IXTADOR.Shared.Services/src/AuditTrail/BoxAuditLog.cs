/*
 * Audit entry for one box, filled from the service response, with read-only views that supply
 * defaults. User falls back to "N/A". Date converts the numeric AuditDate through
 * DateFromUnixValue into local time. Sensor falls back to 0.
 */
using IXTADOR.Shared.Services.General.Extensions;
using System;

namespace IXTADOR.Shared.Services.AuditTrail
{
    public class BoxAuditLog : IAuditLog
    {
        private string _user;
        public string _id { get; set; }
        public string BoxId { get; set; }
        public string BoreholeId { get; set; }
        public string ProjectId { get; set; }
        public Sensor? SensorId { get; set; }
        public string User
        {
            get
            {
                return _user ?? "N/A";
            }
            set { _user = value; }
        }
        public double AuditDate { get; set; }
        public string ActivityType { get; set; }
        public string Message { get; set; }

        public DateTime Date
        {
            get { return AuditDate.DateFromUnixValue().ToLocalTime(); }
        }

        public string Activity
        {
            get
            {
                return ActivityType;
            }
        }

        public Sensor Sensor
        {
            get
            {
                // The literal 0 converts to any enum, so a missing SensorId yields the Sensor
                // value 0 even if no member is named for it.
                return SensorId ?? 0;
            }
        }
    }
}
