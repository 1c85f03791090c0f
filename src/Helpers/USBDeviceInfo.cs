/*
 * Wraps a device's caption and ID strings and derives three values from them on demand: a pair ID
 * taken from the ID, a COM port name from the caption's last bracketed text, and a port type from
 * caption keywords. Each getter caches its result in a field once found. An empty result, or the
 * default port type, is worked out again on the next read.
 */
namespace RenbeTor.Helpers
{
    /// <summary>
    /// USB device info
    /// </summary>
    public class USBDeviceInfo
    {
        /// <summary>
        /// Device name
        /// </summary>
        private string caption;

        /// <summary>
        /// Device ID
        /// </summary>
        private string deviceID;

        /// <summary>
        /// Device pair ID
        /// </summary>
        private string pairID;

        /// <summary>
        /// COM port
        /// </summary>
        private string com;

        /// <summary>
        /// Port type
        /// </summary>
        private PortType portType;

        /// <summary>
        /// USB device info
        /// </summary>
        /// <param name="caption">device name</param>
        /// <param name="deviceID">device id</param>
        public USBDeviceInfo(string caption, string deviceID)
        {
            this.caption = caption;
            this.deviceID = deviceID;
        }

        /// <summary>
        /// Get device pair id
        /// </summary>
        public string PairID
        {
            get
            {
                if (string.IsNullOrEmpty(pairID))
                {
                    // Takes the last path segment of the ID, splits it on '&' and keeps the second
                    // piece, so "...\AB&CD&0" gives "CD". With no backslash, or with only one
                    // piece, the result stays null.
                    int i = deviceID.LastIndexOf('\\');
                    if (i != -1)
                    {
                        string[] strs = deviceID.Substring(i + 1).Split(new char[] { '&' });
                        if (strs.Length > 1)
                        {
                            pairID = strs[1];
                        }
                    }
                }

                return pairID;
            }
        }

        /// <summary>
        /// Get COM
        /// </summary>
        public string COM
        {
            get
            {
                if (string.IsNullOrEmpty(com))
                {
                    // Uses the last '(' and the last ')', so "Modem (COM5)" gives "COM5".
                    // Bracketed text without "COM" leaves the result null.
                    int i = caption.LastIndexOf('(');
                    if (i != -1)
                    {
                        int j = caption.LastIndexOf(')');
                        if (j != -1 && j > i)
                        {
                            string port = caption.Substring(i + 1, j - i - 1);
                            if (port.Contains("COM"))
                            {
                                com = port;
                            }
                        }
                    }
                }

                return com;
            }
        }

        /// <summary>
        /// Get port type
        /// </summary>
        public PortType PortType
        {
            get
            {
                if (portType == default(PortType))
                {
                    if (caption.ToLower().Contains("3g application interface"))
                    {
                        portType = PortType.Voice;
                    }

                    // Both keywords are tested in lower case. If a caption holds both, Command
                    // wins because it is checked second.
                    if (caption.ToLower().Contains("3g pc ui interface"))
                    {
                        portType = PortType.Command;
                    }
                }

                return portType;
            }
        }
    }
}
