using System;
using RenbeTor.Helpers;

namespace RenbeTor.Models
{
    public class MessageModel:BaseModel
    {
        public CustomerModel Person { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// message primary state
        /// </summary>
        public PrimaryState PrimaryMessageState { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// incomming message date time
        /// </summary>
        public DateTime IncommingMessageTime { get; set; }

        /// <summary>
        /// program for sinchronization
        /// </summary>
        public ProgramsForSinchronization Program { get; set; }

        public MessageModel()
        {
        }

        /// <summary>
        /// create new message for communication with service for the message
        /// </summary>
        public MessageModel(CustomerModel customerModel, DeviceNotificationEventArgs e)
        {
            this.Person = customerModel;
            this.Text = e.Text;
            this.Phone = e.PhoneNumber;
            // Only the time of day is kept; parsing it gives today's date with that time, using
            // the current culture.
            this.IncommingMessageTime = DateTime.Parse(e.TimeOfCall.ToLongTimeString());
            this.PrimaryMessageState = e.PrimaryState;
            // Marked as changed so the new message gets saved.
            this.IsChange = true;
        }
    }
}
