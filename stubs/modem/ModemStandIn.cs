// Stand-in for the Huawei E3531 3G USB modem, a device, which is not rebuilt. socat makes a
// pseudo-terminal pair; the stand-in holds one end and the program's port code opens the other
// (PortName). It answers the AT commands the program sends from its own state: a SIM inserted or
// not, its PIN, the tries left and the card lock. Each SMS PDU it is sent is kept in Pdus.
// Needs socat, and libptyctl.so (ptyctl.c) preloaded so that Mono's SerialPort opens a pty.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace RenbeTor.Tests
{
    public sealed class ModemStandIn : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "callmi-modem-" + Guid.NewGuid().ToString("N"));
        readonly Process socat;
        readonly SerialPort line;
        readonly Thread reader;
        readonly StringBuilder received = new StringBuilder();
        volatile bool stopped;
        bool pduMode;
        int tries = 3;
        bool pinEntered;

        public ModemStandIn(bool simInserted = true, string pin = null, bool cardLocked = false)
        {
            SimInserted = simInserted;
            Pin = pin;
            pinEntered = pin == null;
            CardLocked = cardLocked;
            Pdus = new List<string>();
            Directory.CreateDirectory(folder);
            PortName = Path.Combine(folder, "ttyModem");
            string modemEnd = Path.Combine(folder, "ttyStandIn");
            socat = Process.Start(new ProcessStartInfo("socat",
                "pty,raw,echo=0,link=" + modemEnd + " pty,raw,echo=0,link=" + PortName) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(modemEnd) && File.Exists(PortName)); i++)
            {
                Thread.Sleep(50);
            }
            line = new SerialPort(modemEnd, 9600) { ReadTimeout = 100 };
            line.Open();
            reader = new Thread(Listen) { IsBackground = true };
            reader.Start();
        }

        public string PortName { get; private set; }

        public bool SimInserted { get; set; }

        public string Pin { get; set; }

        public bool CardLocked { get; set; }

        /// <summary>
        /// How long the modem takes to check a PIN, in milliseconds.
        /// </summary>
        public int PinCheckTime { get; set; }

        /// <summary>
        /// The IMSI is fixed here, whatever the SIM state; a real modem reports the inserted card's
        /// own IMSI.
        /// </summary>
        public string Imsi { get { return "284011234567890"; } }

        public List<string> Pdus { get; private set; }

        void Listen()
        {
            var buffer = new byte[256];
            while (!stopped)
            {
                int count;
                try
                {
                    count = line.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    return;
                }
                for (int i = 0; i < count; i++)
                {
                    Take((char)buffer[i]);
                }
            }
        }

        /// <summary>
        /// Commands are never echoed back here, even before ATE0; a real modem echoes them by
        /// default.
        /// </summary>
        void Take(char symbol)
        {
            if (pduMode && symbol == (char)26)
            {
                pduMode = false;
                lock (Pdus)
                {
                    Pdus.Add(received.ToString().Trim());
                }
                received.Clear();
                // The number after +CMGS counts the PDUs kept so far, and nothing is sent out; a
                // real modem gives the network's message reference.
                Reply("+CMGS: " + Pdus.Count, "OK");
            }
            else if (!pduMode && symbol == '\r')
            {
                string command = received.ToString().Trim();
                received.Clear();
                if (command.Length > 0)
                {
                    Answer(command);
                }
            }
            else
            {
                received.Append(symbol);
            }
        }

        void Answer(string command)
        {
            string simError = !SimInserted ? "+CME ERROR: SIM not inserted"
                : tries == 0 ? "+CME ERROR: SIM PUK required"
                : !pinEntered ? "+CME ERROR: SIM PIN required" : null;
            switch (command.ToUpperInvariant())
            {
                case "AT": case "AT+CMEE=2": case "ATE0": case "AT+CLIP=1": case "AT+CFUN=1":
                case "AT+CLVL=5": case "AT+CMGF=0": case "AT^CVOICE=0":
                    Reply("OK");
                    return;
                case "AT^CPIN?":
                    if (!SimInserted)
                        Reply(simError);
                    else
                        Reply(tries == 0 ? "^CPIN: SIM PUK" : pinEntered ? "^CPIN: READY" : "^CPIN: SIM PIN", "OK");
                    return;
                case "AT^CARDLOCK?":
                    Reply(CardLocked ? "^CARDLOCK: 1,10,0" : "^CARDLOCK: 2,10,0", "OK");
                    return;
                case "AT+CIMI":
                    if (simError != null)
                        Reply(simError);
                    else
                        Reply(Imsi, "OK");
                    return;
                case "AT^CVOICE=?":
                    Reply("^CVOICE:(0)", "OK");
                    return;
                case "AT+CGMM":
                    Reply("E3531", "OK");
                    return;
            }
            if (command.StartsWith("AT^CPIN=\"", StringComparison.OrdinalIgnoreCase) && SimInserted && tries > 0 && !pinEntered)
            {
                Thread.Sleep(PinCheckTime);
                if (command.Substring(9).TrimEnd('"') == Pin)
                {
                    pinEntered = true;
                    tries = 3;
                    Reply("OK");
                }
                else
                {
                    tries--;
                    Reply("+CME ERROR: incorrect password");
                }
            }
            else if (command.StartsWith("AT^CPIN=", StringComparison.OrdinalIgnoreCase) && simError != null)
            {
                Reply(simError);
            }
            else if (command.StartsWith("AT+CMGS=", StringComparison.OrdinalIgnoreCase))
            {
                pduMode = true;
                line.Write("\r\n> ");
            }
            else
            {
                Reply("ERROR");
            }
        }

        void Reply(params string[] lines)
        {
            line.Write("\r\n" + string.Join("\r\n\r\n", lines) + "\r\n");
        }

        public void Dispose()
        {
            stopped = true;
            reader.Join(1000);
            line.Close();
            if (!socat.HasExited)
            {
                socat.Kill();
            }
            socat.WaitForExit(1000);
            Directory.Delete(folder, true);
        }
    }
}
