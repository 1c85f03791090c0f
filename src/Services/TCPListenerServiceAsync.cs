/*
 * A TCP listener bound to a configured local IPv4 address and port accepts a phone's connection,
 * reads its JSON call-state messages and turns them into DeviceNotification events. Call commands
 * go back to the phone over a separate short-lived socket to the same port at the phone's address.
 * Open starts a background task that polls for connections until Close cancels the shared token;
 * each accepted connection replaces the client field and gets its own reading task. The current
 * number, call times and states are fields kept across messages, so each end-of-call event reports
 * values gathered from earlier messages.
 */
using RenbeTor.Helpers;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RenbeTor.Services
{
    public class TCPListenerServiceAsync : IConnectionService
    {
        #region IConnectionService

        /// <summary>
        /// Raised from the background accept or reading task, not from the thread that called Open.
        /// </summary>
        public event EventHandler<DeviceNotificationEventArgs> DeviceNotification;

        public bool HasSim { get; private set; }

        public bool HasVoice { get; private set; }


        public System.Action CloseAction { get; set; }

        public string PhoneIP { get; set; }

        public bool IsDeviceResponding { get; set; }
        public int WaitingMessages => 0;

        #endregion

        #region Fields

        /// <summary>
        /// Number of the call in progress; empty means none. Ringing compares against it to raise
        /// NewCall once per call, and the Finish, Rejected and OutRejected cases clear it.
        /// </summary>
        private string currentPhoneNumber = String.Empty;
        /// <summary>
        /// Set only when Ringing arrives and then reported by each end-of-call event; nothing here
        /// resets it between calls.
        /// </summary>
        private PrimaryState primaryCallState;

        private TcpClient client;
        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Captured on a new Ringing and on Answer; reported as TimeOfCall and TimeOfAnswer when
        /// the call ends.
        /// </summary>
        private DateTime incommingCallTime;
        private DateTime answerCallTime;
        private ThreeGCallState callState;

        private bool isOpen;
        private int port;
        private string ipAddress;

        #endregion

        #region Constructors

        public TCPListenerServiceAsync(string ipAddress, int port)
        {
            this.port = port;
            this.ipAddress = ipAddress;
            HasVoice = true;
            HasSim = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the local IPv4 address whose text equals ipAddress exactly, or null when none
        /// does.
        /// </summary>
        private IPAddress GetLocalIPAddress()
        {
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress addrress in hostEntry.AddressList)
            {
                if (addrress.AddressFamily == AddressFamily.InterNetwork && addrress.ToString() == ipAddress)
                {
                    return addrress;
                }
            }
            return null;
        }

        public bool IsOpen { get { return isOpen; } }

        public bool IsClientConnected { get { return client != null && client.Connected; } }

        public string OutCommingCall { get; set; }

        public string TextMessage { get; set; }

        public void SendSMS(string number, string message)
        {
        }

        #endregion

        #region Private Methods

        public void Open()
        {
            if (!isOpen && port != 0)
            {
                try
                {
                    // When no local address matches, the TcpListener constructor throws
                    // ArgumentNullException, caught below; this happens before isOpen is set, so
                    // the service stays closed.
                    TcpListener server = new TcpListener(GetLocalIPAddress(), port);
                    // Cancelling the old source stops any loop still watching the previous token,
                    // and the new listener gets a fresh one.
                    cts.Cancel();
                    cts = new CancellationTokenSource();
                    // Set before the task runs so a second Open returns at once; the task resets
                    // it if Start fails, for example when the port is already in use.
                    isOpen = true;
                    Task listeningTask = new Task(() =>
                    {
                        try
                        {
                            server.Start();
                        }
                        catch (Exception)
                        {
                            isOpen = false;
                            return;
                        }
                        AcceptConnections(server, cts.Token);
                    }, cts.Token);
                    listeningTask.Start();
                }
                catch (ArgumentNullException) { }
                catch (ArgumentOutOfRangeException) { }//port is not between-or not equal to zero (0x0000 through 0xFFFF)
            }
        }

        /// <summary>
        /// Cancelling ends the accept loop, which then stops the listener; a reading loop checks
        /// the token only between reads, so one blocked in Read waits for the phone's next data or
        /// disconnect.
        /// </summary>
        public void Close()
        {
            if (isOpen)
            {
                isOpen = false;
                cts.Cancel();
            }
        }

        public void Call(string number)
        {
            StartStopAnswerClient(number, JsonCallState.Call);
        }

        public void AcceptCall()
        {
            StartStopAnswerClient(string.Empty, JsonCallState.Answer);
        }

        public void RejectCall()
        {
            StartStopAnswerClient(string.Empty, JsonCallState.Reject);
        }

        // Wraps raising an event in a protected virtual method 
        // to make it easier for derived classes to customize event invocation behavior. 
        protected virtual void OnDeviceNotification(DeviceNotificationEventArgs e)
        {
            DeviceNotification?.Invoke(this, e);
        }


        /// <summary>
        /// Sends one ASCII command per call on a new socket to PhoneIP at the listener's port, then
        /// closes it without reading a reply. Call with "12345" sends "CallTo 12345", Answer sends
        /// "Answer", and any other state sends "EndCall". Nothing is sent unless the phone's own
        /// connection is up, and errors only go to the console, so callers cannot tell whether the
        /// command got through.
        /// </summary>
        public void StartStopAnswerClient(string phoneNumber, JsonCallState state)
        {
            try
            {
                // PhoneIP holds the address of the last phone that connected; a missing or
                // malformed value makes Parse throw, caught by the outer handler.
                IPAddress ipAddress = IPAddress.Parse(PhoneIP);
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

                if (client.Connected)
                {
                    Socket senderSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        senderSock.Connect(remoteEP);//Connect to remote device.

                        string command = String.Empty;
                        if (state == JsonCallState.Call)
                        {
                            command = "CallTo " + phoneNumber;
                        }
                        else if (state == JsonCallState.Answer)
                        {
                            command = "Answer";
                        }
                        else
                        {
                            command = "EndCall";
                        }

                        byte[] messageSent = Encoding.ASCII.GetBytes(command);
                        senderSock.Send(messageSent);

                        senderSock.Shutdown(SocketShutdown.Both);
                        senderSock.Close();
                    }
                    catch (ArgumentNullException ane)
                    {
                        System.Console.WriteLine("ArgumentNullException : {0}", ane.ToString());
                    }
                    catch (SocketException se)
                    {
                        System.Console.WriteLine("SocketException : {0}", se.ToString());
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Unexpected exception : {0}", e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Polls Pending instead of blocking in AcceptTcpClient so the token is checked on every
        /// pass. Each accepted connection overwrites client and PhoneIP, so commands and
        /// Disconnected handling then target only the newest phone.
        /// </summary>
        private void AcceptConnections(TcpListener server, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                if (server.Pending())
                {
                    client = server.AcceptTcpClient();
                    string[] arr = client.Client.RemoteEndPoint.ToString().Split(':');
                    PhoneIP = arr[0];

                    try
                    {
                        new Task(() =>
                        {
                            try
                            {
                                // Exceptions from the read loop, such as after the client is
                                // closed, end this task silently.
                                EchoAsync(client, ct);
                            }
                            catch (Exception)
                            { }
                        }).Start();
                    }
                    catch (Exception)
                    {
                        // Reached only if the reading task cannot be started: subscribers get a
                        // null argument, the call is forgotten, and cancelling the shared token
                        // ends this loop and stops the listener.
                        OnListenerNotification(null);
                        currentPhoneNumber = String.Empty;
                        cts.Cancel();
                    }
                }
            }
            server.Stop();
        }

        /// <summary>
        /// Runs synchronously on its task, reading up to 1024 bytes at a time; each chunk is
        /// decoded as UTF-8 and parsed as one whole message, whose state then updates the call
        /// fields and may raise a notification.
        /// </summary>
        private void EchoAsync(TcpClient client, CancellationToken ct)
        {
            // Buffer for reading data
            Byte[] bytes = new Byte[1024];
            String data;

            NetworkStream stream = client.GetStream();

            int i;

            while (!ct.IsCancellationRequested)
            {
                // Loop to receive all the data sent by the client.
                i = stream.Read(bytes, 0, bytes.Length);
                if (i != 0)
                {
                    data = System.Text.Encoding.UTF8.GetString(bytes, 0, i);
                    WiFiCallData wifiData = ParseMessage(data);

                    if (wifiData != null)
                    {
                        switch (wifiData.State)
                        {
                            case WiFiCallState.IDLE:
                                break;

                            // A repeated Ringing for the same number raises no second NewCall; a
                            // different number starts a new call and resets its ring time.
                            case WiFiCallState.Ringing:
                                primaryCallState = PrimaryState.Incomming;

                                string phoneNumber = wifiData.PhoneNumber;

                                if (currentPhoneNumber != phoneNumber)
                                {
                                    currentPhoneNumber = phoneNumber;
                                    incommingCallTime = DateTime.Now;
                                    OnListenerNotification(new DeviceNotificationEventArgs()
                                    {
                                        PhoneNumber = currentPhoneNumber,
                                        DeviceState = DeviceState.NewCall
                                    });
                                }
                                break;

                            case WiFiCallState.Answer:
                                // A state report shows the phone is alive, and the answer time is
                                // kept for the end-of-call event.
                                IsDeviceResponding = true;
                                callState = ThreeGCallState.Accept;
                                answerCallTime = DateTime.Now;
                                OnListenerNotification(new DeviceNotificationEventArgs()
                                {
                                    PhoneNumber = currentPhoneNumber,
                                    CallState = ThreeGCallState.Accept,
                                    DeviceState = DeviceState.AnswerCall,
                                });
                                break;

                            case WiFiCallState.NotResponding:
                                IsDeviceResponding = false;
                                break;

                            case WiFiCallState.Finish:
                                // Duration arrives from the phone in seconds, e.g. 75 becomes 1
                                // minute 15 seconds.
                                callState = ThreeGCallState.Accept;
                                OnListenerNotification(new DeviceNotificationEventArgs()
                                {
                                    PhoneNumber = currentPhoneNumber,
                                    DeviceState = DeviceState.EndCall,
                                    PrimaryState = primaryCallState,
                                    CallState = callState,
                                    Duration = TimeSpan.FromSeconds(wifiData.Duration),
                                    TimeOfCall = incommingCallTime,
                                    TimeOfAnswer = answerCallTime,
                                });

                                currentPhoneNumber = String.Empty;
                                break;

                            case WiFiCallState.Rejected:
                                callState = ThreeGCallState.Reject;
                                OnListenerNotification(new DeviceNotificationEventArgs()
                                {
                                    PhoneNumber = currentPhoneNumber,
                                    DeviceState = DeviceState.EndCall,
                                    PrimaryState = primaryCallState,
                                    CallState = callState,
                                    Duration = TimeSpan.FromSeconds(0),
                                    TimeOfCall = incommingCallTime,
                                    TimeOfAnswer = answerCallTime,
                                });
                                currentPhoneNumber = String.Empty;
                                break;

                            case WiFiCallState.OutRejected:
                                // Uses the number from the message rather than currentPhoneNumber,
                                // which an outgoing call does not set here.
                                callState = ThreeGCallState.RejectGsm;
                                OnListenerNotification(new DeviceNotificationEventArgs()
                                {
                                    PhoneNumber = wifiData.PhoneNumber,
                                    DeviceState = DeviceState.EndCall,
                                    PrimaryState = primaryCallState,
                                    CallState = callState,
                                    Duration = TimeSpan.FromSeconds(wifiData.Duration),
                                    TimeOfCall = incommingCallTime,
                                    TimeOfAnswer = answerCallTime,
                                });
                                currentPhoneNumber = String.Empty;
                                break;
                        }
                    }
                }
                else
                {
                    // The phone closed the connection.
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null for anything it cannot use. A Disconnected message closes the client, which
        /// makes the next Read fail and ends the reading task. Text with AnswerState has everything
        /// through the first "JSON|" dropped and any further markers removed; other text must
        /// contain "JSON|", and what follows is deserialized, so "JSON|{...}" yields the object
        /// from "{...}". Bad JSON is swallowed and also gives null.
        /// </summary>
        private WiFiCallData ParseMessage(string data)
        {
            try
            {
                int substrStart = data.IndexOf("JSON|");

                if (data.IndexOf("Disconnected") >= 0)
                {
                    client.Close();
                    return null;
                }

                if (data.IndexOf("AnswerState") >= 0)
                {
                    data = data.Substring(substrStart + 5);
                    data = data.Replace("JSON|", string.Empty);
                    WiFiCallData dataResult = JsonConvert.DeserializeObject<WiFiCallData>(data);
                    return dataResult;
                }
                else if (substrStart >= 0)
                {
                    data = data.Substring(substrStart + 5);
                    WiFiCallData dataResult = JsonConvert.DeserializeObject<WiFiCallData>(data);
                    return dataResult;
                }
                return null;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Same as OnDeviceNotification but private; the accept and reading loops raise events
        /// through this one.
        /// </summary>
        private void OnListenerNotification(DeviceNotificationEventArgs e)
        {
            DeviceNotification?.Invoke(this, e);
        }

        #endregion
    }
}
