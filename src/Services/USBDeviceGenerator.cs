/*
 * Finds attached modems through WMI: it lists Plug and Play entities whose names contain both
 * "(COM" and "HUAWEI", wraps each name and device ID in a USBDeviceInfo, then pairs every command
 * port with a voice port of the same PairID into a USBDevice.
 */
using RenbeTor.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace RenbeTor.Services
{
    public class USBDeviceGenerator
    {
        #region Public Methods

        public List<USBDevice> GetUSBDevices()
        {
            var usbDeviceList = new List<USBDevice>();

            var usbInfoList = GetUSBInfos();

            var commandDevices = usbInfoList.Where(c => c.PortType == PortType.Command);
            foreach (var commandDevice in commandDevices)
            {
                // A command port with no matching voice port is left out, and when several voice
                // ports match, the first one listed is used.
                var voiceDevice = usbInfoList.FirstOrDefault(v => v.PortType == PortType.Voice && v.PairID == commandDevice.PairID);
                if (voiceDevice != null)
                {
                    usbDeviceList.Add(new USBDevice() { Command = commandDevice, Voice = voiceDevice });
                }
            }
            return usbDeviceList;
        }

        #endregion

        #region Private Methods

        private List<USBDeviceInfo> GetUSBInfos()
        {
            var result = new List<USBDeviceInfo>();

            // The searcher and the result collection are disposed once the list is built.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
               @"SELECT * From Win32_PnPEntity 
                WHERE Name LIKE '%(COM%' AND 
                      Name LIKE '%HUAWEI%'"))
            using (ManagementObjectCollection collection = searcher.Get())
            {
                foreach (ManagementObject device in collection)
                {
                    result.Add(new USBDeviceInfo(
                                    (string)device.GetPropertyValue("Name"),
                                    (string)device.GetPropertyValue("DeviceID")));
                }
            }

            return result;
        }

        #endregion
    }
}
