/*
 * Pairs the command-port and voice-port entries of one modem.
 */
namespace RenbeTor.Helpers
{
    public class USBDevice
    {
        #region Properties

        public USBDeviceInfo Command { get; set; }

        public USBDeviceInfo Voice { get; set; }

        #endregion
    }
}
