namespace RenbeTor.Helpers.Interfaces
{
    using System;

    /// <summary>
    /// IConnectionService interface
    /// </summary>
    public interface IConnectionService
    {
        /// <summary>
        /// Raised when there is a device notification event
        /// </summary>
        event EventHandler<DeviceNotificationEventArgs> DeviceNotification;

        /// <summary>
        /// Gets a value indicating whether the connection is open
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Gets a value indicating whether event arguments connection is established
        /// and data can be sent and received from the device.
        /// </summary>
        bool IsClientConnected { get; }

        /// <summary>
        /// Gets waiting messages
        /// </summary>
        int WaitingMessages { get; }

        /// <summary>
        /// Gets or sets outcomming call
        /// </summary>
        string OutCommingCall { get; set; }

        /// <summary>
        /// Gets or sets outcomming message
        /// </summary>
        string TextMessage { get; set; }

        /// <summary>
        /// Gets a value indicating whether connection has voice
        /// </summary>
        bool HasVoice { get; }

        /// <summary>
        /// Gets a value indicating whether connection has sim card inserted
        /// and line received
        /// </summary>
        bool HasSim { get; }

        /// <summary>
        /// Gets or sets a value indicating whether device is responding
        /// </summary>
        bool IsDeviceResponding { get; set; }

        /// <summary>
        /// Gets or sets close action
        /// </summary>
        Action CloseAction { get; set; }

        /// <summary>
        /// Creatte connection
        /// </summary>
        void Open();

        /// <summary>
        /// Close connection
        /// </summary>
        void Close();

        /// <summary>
        /// Make outcomming call
        /// </summary>
        /// <param name="number">Phone number</param>
        void Call(string number);

        /// <summary>
        /// Answer call
        /// </summary>
        void AcceptCall();

        /// <summary>
        /// End call
        /// </summary>
        void RejectCall();

        /// <summary>
        /// Send SMS
        /// </summary>
        /// <param name="number">Phone number</param>
        /// <param name="message">Message to send</param>
        void SendSMS(string number, string message);
    }
}
