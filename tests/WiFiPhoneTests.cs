/*
 * Drives TCPListenerServiceAsync, the listener used for a Wi-Fi phone, against the PhoneApp helper
 * acting as the phone on a free local port. Each test opens the listener through
 * CheckConnectionService, lets the phone send call-state reports and checks the events the program
 * raises, and sends commands from the program and checks the text the phone receives. The listener
 * is closed in a finally block so its port is released even when an assertion fails.
 */
using System;
using System.Net;
using System.Net.Sockets;
using RenbeTor.Helpers;
using RenbeTor.Models;
using RenbeTor.Services;
using Xunit;

namespace RenbeTor.Tests
{
    public class WiFiPhoneTests
    {
        // As MainViewModel builds it for Settings.Connection = WiFi, opened through the check.
        static TCPListenerServiceAsync OpenProgram(int port)
        {
            Storage.Clean();
            var program = new TCPListenerServiceAsync(PhoneApp.HostAddress, port);
            var check = new CheckConnectionService(new Settings());
            // IsCorrectSettings is what opens the listener here; the next assertion confirms it
            // was left open.
            Assert.True(check.IsCorrectSettings(program, new BaseConfiguration { SynchronizedProgram = ProgramsForSinchronization.Others }));
            Assert.True(program.IsOpen);
            return program;
        }

        [Fact]
        public void AnIncomingCallIsRungAnsweredAndFinished()
        {
            int port = PhoneApp.FreePort();
            var program = OpenProgram(port);
            try
            {
                using (var phone = new PhoneApp(program, port))
                {
                    phone.Send(WiFiCallState.Ringing, "0888123456");
                    var ring = phone.Next();
                    Assert.Equal(DeviceState.NewCall, ring.DeviceState);
                    Assert.Equal("0888123456", ring.PhoneNumber);

                    program.AcceptCall();
                    Assert.Equal("Answer", phone.Command());
                    phone.Send(WiFiCallState.Answer, "0888123456");
                    Assert.Equal(DeviceState.AnswerCall, phone.Next().DeviceState);

                    // The Finish report carries the call length in seconds, 42 here, which the end
                    // event turns into its Duration.
                    phone.Send(WiFiCallState.Finish, "0888123456", 42);
                    var end = phone.Next();
                    Assert.Equal(DeviceState.EndCall, end.DeviceState);
                    Assert.Equal("0888123456", end.PhoneNumber);
                    Assert.Equal(PrimaryState.Incomming, end.PrimaryState);
                    Assert.Equal(ThreeGCallState.Accept, end.CallState);
                    Assert.Equal(TimeSpan.FromSeconds(42), end.Duration);

                    // RejectCall after the call has finished still sends EndCall to the phone.
                    program.RejectCall();
                    Assert.Equal("EndCall", phone.Command());
                }
            }
            finally
            {
                program.Close();
            }
        }

        [Fact]
        public void AnOutgoingCallReachesThePhoneAndItsRejectionIsReported()
        {
            int port = PhoneApp.FreePort();
            var program = OpenProgram(port);
            try
            {
                using (var phone = new PhoneApp(program, port))
                {
                    program.Call("0888123456");
                    Assert.Equal("CallTo 0888123456", phone.Command());
                    // The phone refusing an outgoing call ends it with RejectGsm rather than the
                    // Reject seen for an incoming refusal.
                    phone.Send(WiFiCallState.OutRejected, "0888123456");
                    var end = phone.Next();
                    Assert.Equal(DeviceState.EndCall, end.DeviceState);
                    Assert.Equal(ThreeGCallState.RejectGsm, end.CallState);
                    Assert.Equal("0888123456", end.PhoneNumber);
                }
            }
            finally
            {
                program.Close();
            }
        }

        [Fact]
        public void ThePhonesReportsFollowTheirRules()
        {
            int port = PhoneApp.FreePort();
            var program = OpenProgram(port);
            try
            {
                using (var phone = new PhoneApp(program, port))
                {
                    phone.Send(WiFiCallState.Ringing, "0888123456");
                    Assert.Equal(DeviceState.NewCall, phone.Next().DeviceState);
                    // While the call rings, repeated ringing reports in JSON and plain-text form
                    // raise no event of their own, so the next event read is the end of the call.
                    phone.SendQuiet("JSON|{\"PhoneNumber\":\"0888123456\",\"State\":\"Ringing\"}");
                    phone.SendQuiet("Ringing 0888123456");
                    phone.Send(WiFiCallState.Rejected, "0888123456");
                    var end = phone.Next();
                    Assert.Equal(DeviceState.EndCall, end.DeviceState);
                    Assert.Equal(ThreeGCallState.Reject, end.CallState);
                    // A call rejected without being answered has zero Duration.
                    Assert.Equal(TimeSpan.Zero, end.Duration);

                    // A NotResponding state clears IsDeviceResponding, and the next ordinary
                    // report sets it again.
                    phone.SendQuiet("JSON|{\"State\":\"NotResponding\"}");
                    Assert.False(program.IsDeviceResponding);
                    phone.Send(WiFiCallState.Answer, "0888123456");
                    phone.Next();
                    Assert.True(program.IsDeviceResponding);

                    // A Disconnected message drops the client; Until polls until the listener
                    // notices, and no event is left queued.
                    phone.Send("Disconnected");
                    PhoneApp.Until(() => !program.IsClientConnected);
                    Assert.Empty(phone.Events);
                }
            }
            finally
            {
                program.Close();
            }

            // Closed, the listener frees its port.
            var again = new TcpListener(IPAddress.Parse(PhoneApp.HostAddress), port);
            // Start is retried because the port may not be free the instant Close returns.
            PhoneApp.Until(() => { try { again.Start(); return true; } catch (SocketException) { return false; } });
            again.Stop();
        }

        [Fact]
        public void NoPortOrAnotherHostsAddressLeavesTheListenerClosed()
        {
            // Open with port 0, or with an address the test treats as not this host's, leaves the
            // listener closed without throwing.
            var noPort = new TCPListenerServiceAsync(PhoneApp.HostAddress, 0);
            noPort.Open();
            Assert.False(noPort.IsOpen);
            var notHere = new TCPListenerServiceAsync("127.0.0.3", PhoneApp.FreePort());
            notHere.Open();
            Assert.False(notHere.IsOpen);
        }
    }
}
