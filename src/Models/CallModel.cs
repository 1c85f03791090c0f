/*
 * Holds one call record: the customer, number, call and answer times, duration, call states and
 * recording path. The second constructor fills all of these from a device notification and sets
 * IsChange so the record counts as changed.
 */
namespace RenbeTor.Models
{
    using System;
    using Helpers;

    /// <summary>
    /// Represents the entity class for the incomming call.
    /// </summary>
    public class CallModel : BaseModel
    {
        public CallModel()
        {
            
        }

        public CallModel(CustomerModel customerModel, DeviceNotificationEventArgs e)
        {
            Person = customerModel;
            Phone = e.PhoneNumber;
            // Formatting with ToLongTimeString and parsing it back keeps only the time of day to
            // whole seconds, so the date part becomes the current date.
            IncommingCallTime = DateTime.Parse(e.TimeOfCall.ToLongTimeString());
            Duration = e.Duration;
            PrimaryCallState = e.PrimaryState;
            CallState = e.CallState;
            AnswerCallTime = DateTime.Parse(e.TimeOfAnswer.ToLongTimeString());
            FileRecordPath = e.FileRecordPath;
            IsChange = true;
        }

        public CustomerModel Person { get; set; }

        public string Phone { get; set; }

        public TimeSpan Duration { get; set; }

        public ThreeGCallState CallState { get; set; }

        public PrimaryState PrimaryCallState { get; set; }

        public DateTime IncommingCallTime { get; set; }

        public DateTime? AnswerCallTime { get; set; }
        
        /// <summary>
        /// Neither constructor sets Program, so it keeps its default unless assigned later.
        /// </summary>
        public ProgramsForSinchronization Program { get; set; }

        public string FileRecordPath { get; set; }
    }
}
