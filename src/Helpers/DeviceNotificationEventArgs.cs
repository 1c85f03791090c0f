/*
 * Carries the details of one device event: phone number, text, duration, device and call states,
 * times and a recording path. It has no logic, so any property left unset keeps its default.
 */
using System;

namespace RenbeTor.Helpers
{
    public class DeviceNotificationEventArgs : EventArgs
    {
        public string PhoneNumber { get; set; }

        public string Text { get; set; }

        public TimeSpan Duration { get; set; }

        public DeviceState DeviceState { get; set; }

        public DateTime TimeOfCall { get; set; }

        public DateTime TimeOfAnswer { get; set; }

        public ThreeGCallState CallState { get; set; }

        public PrimaryState PrimaryState { get; set; }

        public string FileRecordPath { get; set; }
    }
}
