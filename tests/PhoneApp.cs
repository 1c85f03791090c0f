using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Interfaces;

namespace RenbeTor.Tests
{
    /// <summary>
    /// Plays the phone app over loopback: a client that reports calls to the program's listener,
    /// and the phone's own server, on another local address and the same port, for the commands.
    /// </summary>
    sealed class PhoneApp : IDisposable
    {
        const int Wait = 5000;
        readonly TcpListener server;
        TcpClient client;
        public readonly BlockingCollection<DeviceNotificationEventArgs> Events = new BlockingCollection<DeviceNotificationEventArgs>();

        /// <summary>
        /// The program's address, taken as SettingsViewModel.GetLocalIPAddresses takes it.
        /// </summary>
        public static string HostAddress
        {
            get
            {
                return Dns.GetHostEntry(Dns.GetHostName()).AddressList
                    .First(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
            }
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Parse(HostAddress), 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public PhoneApp(IConnectionService program, int port)
        {
            program.DeviceNotification += (s, e) => Events.Add(e);
            IPAddress own = IPAddress.Parse(HostAddress == "127.0.0.1" ? "127.0.0.2" : "127.0.0.1");
            server = new TcpListener(own, port);
            server.Start();
            // The program starts its listener on a task of its own: try until it listens.
            Until(() =>
            {
                client = new TcpClient(new IPEndPoint(own, 0));
                try
                {
                    client.Connect(HostAddress, port);
                    return true;
                }
                catch (SocketException)
                {
                    client.Close();
                    return false;
                }
            });
            Until(() => program.IsClientConnected);
        }

        public void Send(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Send(WiFiCallState state, string number, int duration = 0)
        {
            Send("JSON|{\"PhoneNumber\":\"" + number + "\",\"Direction\":\"Incoming\",\"State\":\"" + state + "\",\"Duration\":" + duration + "}");
        }

        /// <summary>
        /// Sends a report that raises no event, and gives the program time to read it alone.
        /// </summary>
        public void SendQuiet(string text)
        {
            Send(text);
            Thread.Sleep(300);
        }

        public DeviceNotificationEventArgs Next()
        {
            DeviceNotificationEventArgs e;
            if (!Events.TryTake(out e, Wait))
            {
                throw new TimeoutException("no notification");
            }
            return e;
        }

        /// <summary>
        /// Reads the next command the program sends to the phone's server.
        /// </summary>
        public string Command()
        {
            var accept = server.AcceptTcpClientAsync();
            if (!accept.Wait(Wait))
            {
                throw new TimeoutException("no command");
            }
            using (TcpClient sender = accept.Result)
            using (var reader = new StreamReader(sender.GetStream(), Encoding.ASCII))
            {
                sender.ReceiveTimeout = Wait;
                return reader.ReadToEnd();
            }
        }

        public static void Until(Func<bool> condition, int wait = Wait)
        {
            for (int i = 0; !condition(); i++)
            {
                if (i >= wait / 50)
                {
                    throw new TimeoutException("condition not met");
                }
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            client.Close();
            server.Stop();
        }
    }
}
