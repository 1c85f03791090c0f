/*
 * Plain data holder for one call's phone number, direction, state and duration.
 */
using RenbeTor.Helpers;

namespace RenbeTor.Models
{
    public class WiFiCallData
    {
        public string PhoneNumber { get; set; }
        public CallDirection Direction { get; set; }
        public WiFiCallState State { get; set; }
        public int Duration { get; set; }
    }
}
