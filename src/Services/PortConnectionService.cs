/*
 * Drives a 3G modem reached as a USB device over two serial ports: AT commands and status lines go
 * over the command port, and raw call audio over the voice port. The constructor builds the ports
 * and the SMS service. Open checks the SIM, the PIN and voice support before subscribing
 * DataRecieved, and Close tears everything down. DataRecieved parses each status line and keeps
 * per-call state in shared fields, raising DeviceNotification when calls start and end. During a
 * connected call, VoiceDataReceived feeds modem audio into a SavingWaveProvider played by WaveOut,
 * and WaveIn_DataAvailable sends microphone audio to the voice port and the same provider.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.Models;
using RenbeTor.ViewModels;
using RenbeTor.Views;
using NAudio.Wave;
using System.Text.RegularExpressions;

namespace RenbeTor.Services
{
    public class PortConnectionService : IConnectionService
    {
        #region IConnectionService Members

        public event EventHandler<DeviceNotificationEventArgs> DeviceNotification;
        /// <summary>
        /// Holds the number of the call in progress. It is compared against each CLIP line so a
        /// call notifies only once, and it is cleared when the call ends.
        /// </summary>
        private string currentPhoneNumber = string.Empty;
        /// <summary>
        /// Lazy caches for HasVoice and HasSim; once set, they are never read from the port again.
        /// </summary>
        private bool? hasVoice;
        private bool? hasSim;
        /// <summary>
        /// True from an ORIG line until the matching CEND. While it is set, DataRecieved treats
        /// CONN and CEND as an outgoing call and ignores CLIP lines.
        /// </summary>
        private bool isCallFromDongle = false;
        private Serial3GPort commandPort = null;
        private SerialPort voicePort = null;
        /// <summary>
        /// callState and primaryCallState describe the current call and are copied into the
        /// end-of-call notification.
        /// </summary>
        private ThreeGCallState callState;
        private PrimaryState primaryCallState;
        private PrimaryState primaryMessageState;
        /// <summary>
        /// Set when a call starts in either direction and reported as TimeOfCall.
        /// </summary>
        private DateTime incommingCallTime;
        private DateTime outGoingMessageTime;
        /// <summary>
        /// Reset to default(DateTime) after each call, so an unanswered call reports that default
        /// as TimeOfAnswer.
        /// </summary>
        private DateTime answerCallTime;
        /// <summary>
        /// Shared by VoiceDataReceived, WaveIn_DataAvailable and WaveOut. It is created on CONN, or
        /// on ORIG for outgoing calls, and disposed on CEND.
        /// </summary>
        private SavingWaveProvider savingWaveProvider;
        private WaveOut waveOut;
        private WaveIn waveIn;
        private bool hasRecord;
        private SmsService smsService;
        /// <summary>
        /// Plays the incoming ringtone. It is reached through its own dispatcher because call
        /// events arrive on the serial port's event thread.
        /// </summary>
        private MediaPlayer player = new MediaPlayer();

        /// <summary>
        /// Builds both port objects and the SMS service. The voice port is only opened later, in
        /// Open.
        /// </summary>
        public PortConnectionService(USBDevice ports, bool hasRecord)
        {
            this.hasRecord = hasRecord;

            try
            {
                commandPort = new Serial3GPort(ports.Command.COM, ModemConstants.PortBaudRate);



                voicePort = new SerialPort(ports.Voice.COM);
                IsDeviceResponding = true;
                smsService = new SmsService(commandPort);
            }
            catch
            {
                // On any failure IsDeviceResponding becomes false, which makes Open do nothing. A
                // command port that did get opened is closed first.
                if (IsOpen)
                {
                    Close();
                }
                IsDeviceResponding = false;
            }
        }
        public Action CloseAction { get; set; }
        public int WaitingMessages
        {
            // Returns 0 when the constructor failed before the SMS service was created.
            get { return smsService == null ? 0 : smsService.CountWaitingMessages; }
        }
        public bool IsOpen
        {
            get { return commandPort == null ? false : commandPort.IsOpen; }
        }
        public bool IsDeviceResponding { get; set; }
        public bool IsClientConnected
        {
            // Always true for this serial connection.
            get { return true; }
        }
        /// <summary>
        /// Must hold the dialled number before the modem's ORIG line arrives, because DataRecieved
        /// copies it into currentPhoneNumber.
        /// </summary>
        public string OutCommingCall { get; set; }
        public string TextMessage { get; set; }
        public bool HasVoice
        {
            get
            {
                if (!hasVoice.HasValue)
                {
                    // With no command port, false is cached and stays false for the life of the
                    // object.
                    hasVoice = commandPort == null ? false : commandPort.Voice;
                }
                return hasVoice.Value;
            }
        }
        public bool HasSim
        {
            get
            {
                if (!hasSim.HasValue)
                {
                    // Any SIM status other than SimMissing counts as a SIM being present.
                    hasSim = commandPort == null ? false : commandPort.Sim != SimStatus.SimMissing;
                }
                return hasSim.Value;
            }
        }
        #endregion

        #region IConectionService Methods
        /// <summary>
        /// Runs only when the constructor succeeded and InitializeDevice returns true. A missing
        /// SIM ends it early, before the status handler is attached, so no call events are seen.
        /// PIN and PUK outcomes and missing voice support only show messages and still reach the
        /// subscription at the end.
        /// </summary>
        public void Open()
        {
            if (this.IsDeviceResponding)
            {
                if (commandPort.InitializeDevice())
                {
                    try
                    {
                        if (!this.HasSim)
                        {
                            Splasher.CloseSplash();
                            string simMissingMessage = Translator.GetString("strSimExist");
                            MessageBox.Show(simMissingMessage, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            return;
                        }

                        Splasher.CloseSplash();

                        // A SIMLock asks the user for the PIN in a modal PinView. The setup
                        // commands are sent only if that succeeds and the card is not then locked.
                        SimState simState = commandPort.GetPinStatus();
                        if (simState == SimState.SIMLock)
                        {
                            PinViewModel pinViewModel = new PinViewModel(commandPort);
                            var window = new PinView();
                            pinViewModel.View = window;
                            window.DataContext = pinViewModel;
                            window.ShowDialog();
                            if (pinViewModel.Result)
                            {
                                if (commandPort.CardLock)
                                {
                                    string errorMessage = Translator.GetString("strCardLock");
                                    MessageBox.Show(errorMessage, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                                }
                                else
                                {
                                    commandPort.ExecuteInitializeCommand("AT+CLIP=1");
                                    commandPort.ExecuteInitializeCommand("AT+CFUN=1");
                                    commandPort.ExecuteInitializeCommand("AT+CLVL=5");
                                }
                            }
                        }
                        else if (simState == SimState.PUKLock)
                        {
                            string errorMessage = Translator.GetString("strCardLock");
                            MessageBox.Show(errorMessage, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly); 
                        }
                        else
                        {
                            // Turns on caller ID reporting (the CLIP lines parsed in
                            // DataRecieved), sets full modem functionality and sets the speaker
                            // volume level to 5.
                            commandPort.ExecuteInitializeCommand("AT+CLIP=1");
                            commandPort.ExecuteInitializeCommand("AT+CFUN=1");
                            commandPort.ExecuteInitializeCommand("AT+CLVL=5");
                        }

                        if (!this.HasVoice)
                        {
                            Splasher.CloseSplash();
                            string voiceNoSupportMessage = Translator.GetString("strVoiceSupport");
                            MessageBox.Show(voiceNoSupportMessage, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                        else
                        {
                            // Without voice support this port stays closed, but the status handler
                            // below is still attached.
                            voicePort.Open();
                        }

                        // Attached last, so status lines are parsed only after the modem setup
                        // above.
                        commandPort.DataReceived += DataRecieved;
                    }
                    catch (Exception)
                    {
                        // Any failure during setup is logged under a fixed voice-port message, and
                        // the whole connection is closed on the UI thread.
                        ErrorLogService.ErrorLog("Cannot open voice port!", this.GetType() + ".Open");
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Close();
                            }));
                       
                    }
                }
            }
        }

        /// <summary>
        /// Each step tolerates missing objects: a null command port or audio object raises
        /// NullReferenceException, which is swallowed, so Close can run repeatedly or after a
        /// failed constructor. commandPort and voicePort are set to null only when they were open.
        /// </summary>
        public void Close()
        {
            try
            {
                // Detaching first stops new status lines from reaching DataRecieved while the
                // audio objects are disposed.
                commandPort.DataReceived -= DataRecieved;
                if (waveIn != null)
                    waveIn.Dispose();
            }
            catch (NullReferenceException) { }
            try
            {
                if (waveOut != null)
                    waveOut.Dispose();
                if (savingWaveProvider != null)
                    savingWaveProvider.Dispose();
            }
            catch (NullReferenceException) { }

            if (IsOpen)
            {

                try
                {
                    commandPort.Close();
                    commandPort.Dispose();
                    commandPort = null;
                }
                catch (Exception)
                {
                }
            }

            if (voicePort != null && voicePort.IsOpen) 
            {
                try
                {
                    voicePort.Close();
                    voicePort.Dispose();
                    voicePort = null;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Sends ATH first to drop any current call, waits 10 ms, then dials; the trailing
        /// semicolon in ATD requests a voice call. No state is tracked here, because call state
        /// starts only when the modem reports ORIG.
        /// </summary>
        public void Call(string number)
        {
            number = number.Replace(" ", string.Empty);
            commandPort.Write("ATH" + '\r');
            Thread.Sleep(10);
            commandPort.Write("ATD" + number + ";" + '\r');
        }

        public void AcceptCall()
        {
            // Sends ATA up to five times, reading whatever reply is already buffered after each
            // write, and returns as soon as a reply contains OK. If none of the five reads has OK,
            // the method just ends.
            for(int i=0;i<5;i++) 
            {
                string response = string.Empty;
                
                try
                {
                    commandPort.Write("ATA" + '\r');
                    response = commandPort.ReadExisting();
                }
                catch (Exception) 
                {
                    // A write or read failure treats the modem as dead: the view is closed through
                    // CloseAction, the ringtone stops and the connection is closed.
                    ErrorLogService.ErrorLog("3G modem is not functioning", this.GetType() + "IOExeption");
                    CloseAction();
                    MessageBox.Show(Translator.GetString("str3GModem"), Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    player.Stop();
                    Close();
                    break;
                }

                if (response.Contains("OK"))
                    return;
            }
        }

        public void RejectCall()
        {
            try
            {
                // AT+CHUP is sent once, and then the buffered reply is polled up to five times for
                // OK.
                commandPort.Write("AT+CHUP" + '\r');
                for (int i = 0; i < 5; i++)
                {
                    string response = string.Empty;
                    response = commandPort.ReadExisting();
                    if (response.Contains("OK"))
                        break;
                }
            }
            catch (Exception) 
            {
                ErrorLogService.ErrorLog("3G modem is not functioning", this.GetType() + "IOExeption");
                CloseAction();
                MessageBox.Show(Translator.GetString("str3GModem"), Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                player.Stop();
                Close();
            }
         
            // Cleared in every case, including after a modem failure.
            IncommingCallViewModel.Flag = false;
          
        }

        #endregion
        /// <summary>
        /// Runs on the serial port's event thread for each batch of command-port data. It reads
        /// exactly BytesToRead characters, splits them into CRLF-separated lines and handles each
        /// line by substring match. Lines are handled in order, so state changed by one line, such
        /// as isCallFromDongle after ORIG, applies to the lines after it.
        /// </summary>
        void DataRecieved(object sender, SerialDataReceivedEventArgs e)
        {
            char[] commandResponse;
            try
            {
                commandResponse = new char[commandPort.BytesToRead];
            }
            catch (Exception)
            {
                ErrorLogService.ErrorLog("Current port received more bytes!", this.GetType() + ".DataRecieved");
                return;
            }
            try
            {
                commandPort.Read(commandResponse, 0, commandResponse.Length);
            }
            catch (Exception)
            {
                ErrorLogService.ErrorLog("Current port received more bytes!", this.GetType() + ".DataRecieved");
                return;
            }
            string responseCommand = new string(commandResponse);
            string[] itemsCollection = responseCommand.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in itemsCollection)
            {
                // An outgoing call has started. The voice mode command is sent and the playback
                // chain is built now, before the answer, using the dialled number from
                // OutCommingCall.
                if (item.Contains("ORIG"))
                {
                    primaryCallState = PrimaryState.Outgoing;
                    // Each dialled call starts as missed until CONN or CEND says otherwise.
                    callState = ThreeGCallState.MissedGsm;
                    currentPhoneNumber = OutCommingCall;
                    incommingCallTime = DateTime.Now;

                    commandPort.Write(ModemConstants.SetVoiceModeCommand + '\r');

                    savingWaveProvider = new SavingWaveProvider(currentPhoneNumber, hasRecord);
                    waveOut = new WaveOut() { DesiredLatency = 100 };
                    waveOut.Init(savingWaveProvider);
                    // Drops whatever the command port has buffered at this point, including any
                    // reply already received to the voice mode command.
                    commandPort.DiscardInBuffer();
                
                    voicePort.DataReceived += VoiceDataReceived;
                    isCallFromDongle = true;
                }
                // While an outgoing call is active, only CONN and CEND lines are acted on.
                if (isCallFromDongle)
                {
                    if (item.Contains("CONN"))
                    {
                        // Removing before adding leaves exactly one VoiceDataReceived
                        // subscription, since ORIG already attached one.
                        voicePort.DataReceived -= VoiceDataReceived;
                        voicePort.DataReceived += VoiceDataReceived;
                        OnModemNotification(new DeviceNotificationEventArgs { DeviceState = DeviceState.AnswerCallFromDongle });
                        callState = ThreeGCallState.AcceptGsm;
                        answerCallTime = DateTime.Now;
                        // The microphone is started on the UI dispatcher. If recording cannot
                        // start, the user is told about the headset and the WaveIn is detached and
                        // disposed, while the call continues.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            waveIn = new WaveIn();
                            waveIn.DataAvailable += WaveIn_DataAvailable;
                            try
                            {
                                waveIn.StartRecording();
                            }
                            catch (Exception)
                            {
                                ErrorLogService.ErrorLog("HeadSet device is missing!", this.GetType() + ".DataRecieved");
                                MessageBox.Show(Translator.GetString("strHeadSet"), Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                waveIn.DataAvailable -= WaveIn_DataAvailable;
                                waveIn.Dispose();
                            }
                        }
                        ));
                    }
                    else if (item.Contains("CEND"))
                    {
                        // The line must yield at least four fields: the second is the duration in
                        // seconds and the fourth decides the status. For example, fields
                        // ["1","0","21","16"] keep MissedGsm with a 0 s duration, a fourth field
                        // of "31" gives RejectGsm, and any other value keeps the state set
                        // earlier, such as AcceptGsm after CONN.
                        string[] cendMessage = ClearCendMessage(item);
                        if (cendMessage[3] == "16" && cendMessage[1] == "0")
                            callState = ThreeGCallState.MissedGsm;
                        else if (cendMessage[3] == "31")
                            callState = ThreeGCallState.RejectGsm;
                        // Outgoing calls never report a recording path.
                        OnModemNotification(new DeviceNotificationEventArgs { PhoneNumber = currentPhoneNumber, DeviceState = DeviceState.EndCallFromDongle, Duration = TimeSpan.FromSeconds(double.Parse(cendMessage[1])), PrimaryState = this.primaryCallState, CallState = this.callState, TimeOfCall = this.incommingCallTime, TimeOfAnswer = this.answerCallTime, FileRecordPath = string.Empty });
                        // Cleared so the next call's notification does not carry this call's
                        // answer time.
                        this.answerCallTime = new DateTime();
                        currentPhoneNumber = string.Empty;
                        // Teardown runs in this order: the microphone on the UI thread, then
                        // playback, then the voice handler, then the provider, which is nulled so
                        // each call gets a new one.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (waveIn != null)
                            {
                                waveIn.StopRecording();
                                waveIn.Dispose();
                            }
                        }
                           ));
                        if (waveOut != null)
                        {
                            waveOut.Stop();
                            waveOut.Dispose();
                        }
                        if (voicePort.IsOpen)
                        {
                            voicePort.DataReceived -= VoiceDataReceived;
                        }
                        savingWaveProvider.Dispose();
                        savingWaveProvider = null;
                        // Ends outgoing mode, so later CLIP lines are again treated as incoming
                        // calls.
                        IncommingCallViewModel.Flag = false;
                        isCallFromDongle = false;
                    }
                }
                else
                {
                    // RING lines are skipped; an incoming call is recognised by its CLIP line
                    // instead.
                    if (!item.Contains("RING"))
                    {
                        if (item.Contains("CLIP"))
                        {
                            // Every CLIP line restarts the ringtone and marks the call Missed
                            // until a CONN arrives.
                            callState = ThreeGCallState.Missed;
                            player.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                PlayRingtone(@"Ringtones\ringToneIn.mp3");
                            }));
                            primaryCallState = PrimaryState.Incomming;
                            string inPhoneNumber = ClearNumber(item);
                            // Repeated CLIP lines for the same number raise NewCall and stamp the
                            // call time only once. Because currentPhoneNumber is cleared on CEND,
                            // a new call from the same number notifies again.
                            if (currentPhoneNumber != inPhoneNumber)
                            {
                                currentPhoneNumber = inPhoneNumber;
                                incommingCallTime = DateTime.Now;
                                OnModemNotification(new DeviceNotificationEventArgs { PhoneNumber = currentPhoneNumber, DeviceState = DeviceState.NewCall });
                            }
                        }
                        else if (item.Contains("CONN"))
                        {
                            // An incoming call was answered. The ringtone stops and the audio
                            // chain is built as for an outgoing call.
                            player.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                player.Stop();
                            }));
                            callState = ThreeGCallState.Accept;
                            answerCallTime = DateTime.Now;

                            commandPort.Write(ModemConstants.SetVoiceModeCommand + '\r');

                            savingWaveProvider = new SavingWaveProvider(currentPhoneNumber, hasRecord);
                            waveOut = new WaveOut() { DesiredLatency = 100 };
                            waveOut.Init(savingWaveProvider);
                            commandPort.DiscardInBuffer();

                            voicePort.DataReceived += VoiceDataReceived;
                            // If the microphone fails, the provider is disposed as well and the
                            // call continues without microphone audio.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                waveIn = new WaveIn();
                                waveIn.DataAvailable += WaveIn_DataAvailable;
                                try
                                {
                                    waveIn.StartRecording();
                                }
                                catch (Exception)
                                {
                                    ErrorLogService.ErrorLog("HeadSet device is missing!", this.GetType() + ".DataRecieved");
                                    MessageBox.Show(Translator.GetString("strHeadSet"), Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    waveIn.DataAvailable -= WaveIn_DataAvailable;
                                    waveIn.Dispose();
                                    savingWaveProvider.Dispose();
                                }
                            }
                            ));
                        }
                        else if (item.Contains("CEND"))
                        {
                            // An incoming call has ended, whether it was answered or not.
                            player.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                player.Stop();
                            }));
                            // Detaching the microphone handler first stops WaveIn_DataAvailable
                            // from writing into the provider and voice port during teardown.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (waveIn != null)
                                {
                                    waveIn.DataAvailable -= WaveIn_DataAvailable;
                                }
                            }
                            ));
                            string[] cendMessage = ClearCendMessage(item);
                            // A fourth field of "17" marks a rejection; otherwise the state stays
                            // Accept after CONN, or Missed from CLIP. For example, fields
                            // ["1","42","21","17"] report Reject with a 42 s duration.
                            if (cendMessage[3] == "17")
                            {
                                callState = ThreeGCallState.Reject;
                            }
                            // The recording path is reported only when recording is on and a
                            // provider exists, which for an incoming call means it was answered.
                            OnModemNotification(new DeviceNotificationEventArgs { PhoneNumber = currentPhoneNumber, DeviceState = DeviceState.EndCall, PrimaryState = this.primaryCallState, CallState = this.callState, Duration = TimeSpan.FromSeconds(double.Parse(cendMessage[1])), TimeOfCall = this.incommingCallTime, TimeOfAnswer = this.answerCallTime, FileRecordPath = hasRecord && savingWaveProvider != null ? savingWaveProvider.FilePath : string.Empty });
                            this.answerCallTime = new DateTime();
                            currentPhoneNumber = string.Empty;

                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (waveIn != null)
                                    {
                                        waveIn.StopRecording();
                                        waveIn.Dispose();
                                    }
                                }
                            ));
                            if (waveOut != null)
                            {
                                waveOut.Stop();
                                waveOut.Dispose();
                            }
                            if (voicePort.IsOpen)
                            {
                                voicePort.DataReceived -= VoiceDataReceived;
                            }
                            if (savingWaveProvider != null)
                            {
                                savingWaveProvider.Dispose();
                                // A later call that is never answered keeps no recording path.
                                savingWaveProvider = null;
                            }

                            // Reset after notifying, so the next incoming call starts as Missed.
                            callState = ThreeGCallState.Missed;
                            IncommingCallViewModel.Flag = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the serial event thread for each batch of modem audio. The bytes go into the
        /// provider as the Out side, and playback starts whenever WaveOut is not already playing.
        /// Any failure is only logged.
        /// </summary>
        void VoiceDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] voiceResponse = new byte[voicePort.BytesToRead];
            try
            {
                voicePort.Read(voiceResponse, 0, voiceResponse.Length);
                savingWaveProvider.Write(voiceResponse, 0, voiceResponse.Length, SavingWaveProvider.Mode.Out);
                if (waveOut.PlaybackState != PlaybackState.Playing)
                {
                    try
                    {
                        waveOut.Play();
                    }
                    catch (Exception)
                    {
                        // A playback failure is reported to the user, and the microphone and
                        // provider are disposed; the call itself is not ended here.
                        ErrorLogService.ErrorLog("Microphone device is missing!", this.GetType() + ".DataRecieved");
                        MessageBox.Show(Translator.GetString("strMicrophone"), Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        waveOut.Stop();
                        waveIn.Dispose();
                        savingWaveProvider.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                ErrorLogService.ErrorLog("Current port received more bytes!", this.GetType() + ".Voice_DataReceived");
            }

        }

        /// <summary>
        /// Raises DeviceNotification synchronously on the caller's thread, which for call events is
        /// the serial port's event thread.
        /// </summary>
        void OnModemNotification(DeviceNotificationEventArgs e)
        {
            if (DeviceNotification != null)
                this.DeviceNotification(this, e);
        }

        /// <summary>
        /// Handles each microphone buffer. Only BytesRecorded bytes are used, because the buffer
        /// can be larger; they are stored as the In side and sent to the modem's voice port. A
        /// failure detaches this handler, closes the connection and closes the view through
        /// CloseAction.
        /// </summary>
        void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            byte[] commandResponse = e.Buffer;
            try
            {
                savingWaveProvider.Write(commandResponse, 0, e.BytesRecorded, SavingWaveProvider.Mode.In);
                voicePort.Write(commandResponse, 0, e.BytesRecorded);
            }
            catch (Exception)
            {
                waveIn.DataAvailable -= WaveIn_DataAvailable;
                Close();               
                ErrorLogService.ErrorLog("3G modem is not functioning", this.GetType() + "IOExeption");
                CloseAction();
                MessageBox.Show(Translator.GetString("str3GModem"), Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        string[] ClearCendMessage(string item)
        {
            // Drops the first six characters of the line and splits the rest on commas. For
            // example, a line whose text after those six characters is "1,0,21,16" yields
            // ["1","0","21","16"]. Empty fields are removed, so an empty value shifts the later
            // fields left.
            string[] endResult = item.Substring(6).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return endResult;
        }

        string ClearNumber(string p)
        {
            string resultNumber = string.Empty;
            // Takes the first double-quoted text in the line. For example, +CLIP: "5551234",129
            // gives 5551234, while empty quotes or no quotes give "Private Number", which is then
            // compared and reported like any other number.
            Match match = Regex.Match(p, "\"(.*?)\"", RegexOptions.IgnoreCase);
            resultNumber = match.Value.Replace("\"", string.Empty);
            if (string.IsNullOrEmpty(resultNumber))
            {
                resultNumber = "Private Number";
            }
            return resultNumber;
        }

        void PlayRingtone(string ringtone)
        {
            // Resolves the ringtone against the application's startup folder. It runs on the
            // player's dispatcher, which is why DataRecieved reaches it through BeginInvoke.
            string ringtonePath = Path.Combine(System.Windows.Forms.Application.StartupPath, ringtone);
            player.Open(new Uri(ringtonePath));
            player.Play();
        }


        public void SendSMS(string number, string message)
        {
            // NewOutgoingMessage is raised once Add returns, stamped with the time taken here.
            smsService.Add(number, message);
            primaryMessageState = PrimaryState.Outgoing;
            outGoingMessageTime = DateTime.Now;
            OnModemNotification(new DeviceNotificationEventArgs { PhoneNumber = number, Text = message, TimeOfCall = outGoingMessageTime, PrimaryState = primaryMessageState, DeviceState = DeviceState.NewOutgoingMessage });
        }
    }
}
