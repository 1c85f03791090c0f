using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Models;
using RenbeTor.Services;
using Telbebex.Framework.Core.Translation;
using Xunit;

namespace RenbeTor.Tests
{
    public class ModemTests
    {
        [Fact]
        public void ALockedSimIsOpenedWithItsPin()
        {
            // The modem answers a PIN a little after the first read.
            using (var modem = new ModemStandIn(pin: "4321") { PinCheckTime = 240 })
            using (var port = new Serial3GPort(modem.PortName, 9600))
            {
                Assert.True(port.InitializeDevice());
                Assert.Equal(SimStatus.SimLock, port.Sim);
                Assert.Equal(SimState.SIMLock, port.GetPinStatus());
                Assert.Equal(PinStatus.PinOK, port.SetPin("4321"));
                Assert.Equal(SimState.Ready, port.GetPinStatus());
                Assert.Equal(SimStatus.SimUnlock, port.Sim);
            }
        }

        [Fact]
        public void ThreeWrongPinsBlockTheSim()
        {
            using (var modem = new ModemStandIn(pin: "4321"))
            using (var port = new Serial3GPort(modem.PortName, 9600))
            {
                Assert.True(port.InitializeDevice());
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(PinStatus.WrongPin, port.SetPin("0000"));
                }
                // With no tries left, even the right PIN gets the PUK error, and "^CPIN: SIM PUK"
                // reads as PUKLock.
                Assert.Equal(PinStatus.PinBlocked, port.SetPin("4321"));
                Assert.Equal(SimState.PUKLock, port.GetPinStatus());
            }
        }

        [Fact]
        public void TheModemIsReadAsOpenSetsItUp()
        {
            Storage.Clean();
            using (var modem = new ModemStandIn())
            using (var port = new Serial3GPort(modem.PortName, 9600))
            {
                Assert.True(port.InitializeDevice());
                Assert.Equal(SimStatus.SimUnlock, port.Sim);
                Assert.Equal(SimState.Ready, port.GetPinStatus());
                // "^CARDLOCK: 2,10,0" reads as unlocked, the "^CVOICE:(0)" answer as voice
                // support, and the "E3531" model answer as DeviceModel.E3531.
                Assert.False(port.CardLock);
                Assert.True(port.Voice);
                Assert.Equal(DeviceModel.E3531, port.Model);
                port.ExecuteInitializeCommand("AT+CLIP=1");
                var refused = Assert.Throws<WrongCommandException>(() => port.ExecuteInitializeCommand("AT+CUSD=1"));
                Assert.Equal(modem.PortName, refused.Source);

                modem.CardLocked = true;
                // The modem's state is changed without setting the port up again, so CardLock and
                // Sim are expected to ask the modem on every read.
                Assert.True(port.CardLock);
                modem.SimInserted = false;
                Assert.Equal(SimStatus.SimMissing, port.Sim);
            }
            // This path was never created in the freshly cleaned folder, so setup is expected to
            // return false rather than throw.
            using (var port = new Serial3GPort(Path.Combine(Storage.Path, "ttyNone"), 9600))
            {
                Assert.False(port.InitializeDevice());
            }
        }

        static void English()
        {
            // The footer is taken from the program's own resources in en-US, so the test knows the
            // exact text SmsService appends.
            Translator.Current.ProductResourceManager = DictionaryFactory.GetResourceManager();
            Translator.Current.Culture = CultureInfo.GetCultureInfo("en-US");
        }

        // Reads back the number and the text of an SMS-SUBMIT PDU as SmsService builds it.
        static KeyValuePair<string, string> Decode(string pdu)
        {
            // Per the offsets read here, characters 6-7 give the number of digits and the swapped
            // digits start at 10. An odd count is padded with F to whole octets, so 12 digits take
            // 12 characters.
            int digits = Convert.ToInt32(pdu.Substring(6, 2), 16);
            string swapped = pdu.Substring(10, digits + digits % 2);
            var number = new StringBuilder();
            for (int i = 0; i < swapped.Length; i += 2)
            {
                number.Append(swapped[i + 1]).Append(swapped[i]);
            }
            string rest = pdu.Substring(10 + swapped.Length);
            // After the number come protocol identifier 00 and coding scheme 18, which gives
            // 16-bit UCS2 text. Then come the text length in octets and the text itself.
            Assert.Equal("0018", rest.Substring(0, 4));
            int octets = Convert.ToInt32(rest.Substring(4, 2), 16);
            byte[] text = Enumerable.Range(0, octets).Select(i => Convert.ToByte(rest.Substring(6 + 2 * i, 2), 16)).ToArray();
            return new KeyValuePair<string, string>(number.ToString().TrimEnd('F'), Encoding.BigEndianUnicode.GetString(text));
        }

        [Fact]
        public void ALongMessageIsSentInPartsThatFitOneSms()
        {
            English();
            string footer = "\r\n" + Translator.GetString("strServiceMessage");
            // 78 characters, more than the 70 that one UCS2 SMS holds, so it must go in two parts,
            // each with the footer.
            string text = "Здравейте, поръчката ви е готова и можете да я вземете от склада в понеделник.";
            using (var modem = new ModemStandIn())
            using (var port = new Serial3GPort(modem.PortName, 9600))
            {
                Assert.True(port.InitializeDevice());
                var sms = new SmsService(port);
                // The plus, spaces and dashes are expected to be dropped, leaving 359888123456.
                sms.Add("+359 888-123-456", text);
                sms.Add("0888123456", "Call me back");
                PhoneApp.Until(() => sms.CountWaitingMessages == 0, 30000);
                PhoneApp.Until(() => modem.Pdus.Count == 3);

                var parts = modem.Pdus.Select(Decode).ToList();
                Assert.All(parts.Take(2), p => Assert.Equal("359888123456", p.Key));
                Assert.All(parts, p => Assert.EndsWith(footer, p.Value));
                Assert.All(parts, p => Assert.True(p.Value.Length <= 70));
                var bodies = parts.Select(p => p.Value.Substring(0, p.Value.Length - footer.Length)).ToList();
                // Cut at word ends: the parts joined by spaces give the text back.
                Assert.Equal(text, bodies[0] + " " + bodies[1]);
                // A text that fits one SMS is sent whole.
                Assert.Equal("0888123456", parts[2].Key);
                Assert.Equal("Call me back", bodies[2]);
            }
        }

        [Fact]
        public void AMessageWaitsWhileThePortIsClosed()
        {
            English();
            Storage.Clean();
            using (var modem = new ModemStandIn())
            using (var port = new Serial3GPort(modem.PortName, 9600))
            {
                // InitializeDevice is never called, so sending is expected to fail. The service
                // logs under "Sms Service", the message stays queued and the modem gets no PDU.
                var sms = new SmsService(port);
                sms.Add("0888123456", "Hello");
                PhoneApp.Until(() => File.Exists(ErrorLogService.LogFile) && File.ReadAllText(ErrorLogService.LogFile).Contains("Sms Service"));
                Assert.Equal(1, sms.CountWaitingMessages);
                Assert.Empty(modem.Pdus);
            }
        }

        [Fact]
        public void AHuaweiModemsTwoPortsArePaired()
        {
            var command = new USBDeviceInfo("HUAWEI Mobile Connect - 3G PC UI Interface (COM5)", @"USB\VID_12D1&PID_1001&MI_02\6&2B8A4F1&0&0000");
            var voice = new USBDeviceInfo("HUAWEI Mobile Connect - 3G Application Interface (COM6)", @"USB\VID_12D1&PID_1001&MI_01\6&2B8A4F1&0&0000");
            // COM comes from the parentheses in the name, and the test expects the PC UI interface
            // to be the command port and the Application interface the voice port.
            Assert.Equal("COM5", command.COM);
            Assert.Equal(PortType.Command, command.PortType);
            Assert.Equal("COM6", voice.COM);
            Assert.Equal(PortType.Voice, voice.PortType);
            // Both ports share the middle part of the instance path, 2B8A4F1, which pairs them.
            Assert.Equal("2B8A4F1", command.PairID);
            Assert.Equal(command.PairID, voice.PairID);
            // A name with no (COMn) gives a null COM.
            Assert.Null(new USBDeviceInfo("HUAWEI Mobile Connect - 3G Modem", @"USB\VID_12D1&PID_1001&MI_00\6&2B8A4F1&0&0000").COM);
        }
    }
}
