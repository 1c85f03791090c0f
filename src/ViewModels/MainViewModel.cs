/*
 * Runs the main window's logic: it picks a device connection from the saved settings, checks the
 * database settings, and listens for device notifications about calls and messages. Menu commands
 * open the child windows. Most of these first close every other secondary window and pass on the
 * shared data layer, connection service and config. On a ring, the caller is looked up by the last
 * seven characters of the number and an incoming call window is shown. seekingCustomer and
 * currentPhone are set when a call or message starts and are read when the call ends to save the
 * record. The private IsEnable flag, together with the SIM state, gates the phone book, call
 * reports and phone call commands.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Behavior;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.Models;
using RenbeTor.Services;
using RenbeTor.Views;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Threading;

namespace RenbeTor.ViewModels
{
    public class MainViewModel : BaseViewModel, IMain
    {
        #region Fields

        /// <summary>
        /// Command for show call reports
        /// </summary>
        private ICommand callReportsCommand;

        /// <summary>
        /// Command for show phone book
        /// </summary>
        private ICommand phoneBookCommand;

        /// <summary>
        /// Command to reveal settings window
        /// </summary>
        private ICommand settingsCommand;

        /// <summary>
        /// Command to reveal about box
        /// </summary>
        private ICommand aboutCommand;

        /// <summary>
        /// Command to reveal  phone call window
        /// </summary>
        private ICommand phoneCallCommand;

        /// <summary>
        /// Command to reveal info window
        /// </summary>
        private ICommand showInfoCommand;

        /// <summary>
        /// Comamd to exit application
        /// </summary>
        private ICommand exitCommand;

        /// <summary>
        /// Captures PhoneCallView instance
        /// </summary>
        private PhoneCallView phoneCallView;

        /// <summary>
        /// Captures PhoneCallViewModel instance
        /// </summary>
        private PhoneCallViewModel phoneCallViewModel;

        /// <summary>
        /// Captures CallReportsView instance
        /// </summary>
        private CallReportsView callReportsView;

        /// <summary>
        /// Captures CallReportsViewModel instance
        /// </summary>
        private CallReportsViewModel callReportsViewModel;

        /// <summary>
        /// Captures ContactListViewModel instance
        /// </summary>
        private ContactListViewModel contactListViewModel;

        /// <summary>
        /// Captures IncommingCallView instance
        /// </summary>
        private IncommingCallView incommingCallView;

        /// <summary>
        /// Captures IncommingCallViewModel instance
        /// </summary>
        private IncommingCallViewModel incommingCallViewModel;

        /// <summary>
        /// Captures DataLayer instance
        /// </summary>
        private IDataLayer dataLayer;

        /// <summary>
        /// Captures DeviceConnection instance
        /// </summary>
        private IConnectionService connectionService;

        /// <summary>
        /// Captures ContactService instance
        /// </summary>
        private ContactService contactList;

        /// <summary>
        /// Find customer using given parameters for opening  
        /// </summary>
        private CustomerModel seekingCustomer;

        /// <summary>
        /// Captures AboutBoxView instance
        /// </summary>
        private AboutBoxView aboutBoxView;

        /// <summary>
        /// Captures AboutBoxViewModel instance
        /// </summary>
        private AboutBoxViewModel aboutBoxViewModel;

        /// <summary>
        /// Captures ShowInfoView instance
        /// </summary>
        private ShowInfoView infoView;

        /// <summary>
        /// Captures ShowInfoViewModel instance
        /// </summary>
        private ShowInfoViewModel infoViewModel;

        /// <summary>
        /// Captures a settings instance
        /// </summary>
        private Settings config;

        /// <summary>
        /// Created again each time the call reports window is rebuilt, and used only to read the
        /// reports view model from its file.
        /// </summary>
        private XmlSerializer serializer;

        /// <summary>
        /// Captures phone number when the phone is ringing
        /// </summary>
        private string currentPhone;

        /// <summary>
        /// Starts true, so the three gated commands can run at start as long as the connection
        /// reports a SIM.
        /// </summary>
        private bool isEnable = true;
        #endregion Fields
        #region Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public MainViewModel()
        {
            // Must be created before CheckSettings runs. A failed check opens the settings view,
            // which calls CloseAllWindows, and that calls StopBlinking on this service.
            this.BlinkingService = new BlinkingIconService();
            this.config = new Settings();
            // WiFi uses a TCP listener. Any other connection type falls back to a serial port
            // connection.
            if (this.config.Connection == ConnectionType.WiFi)
            {
                // Listens on the local IP and port chosen in the settings.
                this.connectionService = new TCPListenerServiceAsync(this.config.SelectedLocaIP, this.config.SelectedPort);
            }
            else
            {
                // Opens the configured COM/USB port. HasRecord is passed through as the second
                // argument.
                this.connectionService = new PortConnectionService(this.config.COMUSBPort, this.config.HasRecord);
            }

            // CheckSettings runs before the handler is attached, so no device notification is
            // handled while the settings dialog may still be open. A settings window that set a
            // new connection has attached it already (ConnectionService), so it is removed first
            // and attached once.
            this.CheckSettings();
            this.connectionService.DeviceNotification -= new EventHandler<DeviceNotificationEventArgs>(this.DataRecieved_ModemNotification);
            // Removing a handler that was never attached does nothing in C#. This pair therefore
            // leaves exactly one subscription whether or not the settings dialog attached one.
            this.connectionService.DeviceNotification += new EventHandler<DeviceNotificationEventArgs>(this.DataRecieved_ModemNotification);
        }

        #endregion Methods
        #region Properties
        /// <summary>
        /// Executes AboutCommand
        /// </summary>
        public ICommand AboutCommand
        {
            get
            {
                // Each command is built on first read and cached in its field. Later reads return
                // the same instance.
                return this.aboutCommand ?? (this.aboutCommand = new RelayCommand(this.HandleAboutCommand));
            }
        }

        /// <summary>
        /// Execute ShowInfoCommand
        /// </summary>
        public ICommand ShowInfoCommand
        {
            get
            {
                return this.showInfoCommand ?? (this.showInfoCommand = new RelayCommand(this.HandleShowInfoCommand));
            }
        }

        /// <summary>
        /// Executes CallReportsCommand
        /// </summary>
        public ICommand CallReportsCommand
        {
            get
            {
                // This command, the phone book command and the phone call command share
                // HandleCanExecuteCommand. The IsEnable setter clears these three cached fields,
                // so the next read builds a fresh RelayCommand.
                return this.callReportsCommand ?? (this.callReportsCommand = new RelayCommand(this.HandleCallReportsCommand, this.HandleCanExecuteCommand));
            }
        }

        /// <summary>
        /// Executes PhoneBookCommand
        /// </summary>
        public ICommand PhoneBookCommand
        {
            get
            {
                return this.phoneBookCommand ?? (this.phoneBookCommand = new RelayCommand(this.HandlePhoneBookCommand, this.HandleCanExecuteCommand));
            }
        }

        /// <summary>
        /// Executes PhoneCallCommand
        /// </summary>
        public ICommand PhoneCallCommand
        {
            get
            {
                return this.phoneCallCommand ?? (this.phoneCallCommand = new RelayCommand(this.HandlePhoneCallCommand, this.HandleCanExecuteCommand));
            }
        }

        /// <summary>
        /// Executes SettingsCommand
        /// </summary>
        public ICommand SettingsCommand
        {
            get
            {
                return this.settingsCommand ?? (this.settingsCommand = new RelayCommand(this.HandleSettingsCommand));
            }
        }

        /// <summary>
        /// Executes ExitCommand
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                return this.exitCommand ?? (this.exitCommand = new RelayCommand(this.HandleExitCommand));
            }
        }

        /// <summary>
        /// Gets and sets client database
        /// </summary>
        public IDataLayer DataBase
        {
            get
            {
                return this.dataLayer;
            }

            set
            {
                // Only stores the new value. No change notification is raised.
                if (this.dataLayer != value)
                {
                    this.dataLayer = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets device connection
        /// </summary>
        public IConnectionService ConnectionService
        {
            get
            {
                return this.connectionService;
            }

            set
            {
                // The old service is dereferenced to unhook its handler, so this setter relies on
                // a service already being set. The constructor sets one before CheckSettings can
                // open the settings dialog. Setting the same instance again keeps the single
                // existing subscription.
                if (this.connectionService != value)
                {
                    this.connectionService.DeviceNotification -= new EventHandler<DeviceNotificationEventArgs>(this.DataRecieved_ModemNotification);
                    this.connectionService = value;
                    this.connectionService.DeviceNotification += new EventHandler<DeviceNotificationEventArgs>(this.DataRecieved_ModemNotification);
                }
            }
        }

        /// <summary>
        /// Blinking icon when missed calls
        /// </summary>
        public BlinkingIconService BlinkingService { get; set; }

        /// <summary>
        /// Disable RadioButton while the call is active
        /// </summary>
        private bool IsEnable
        {
            get
            {
                return this.isEnable;
            }

            // Every assignment, even of the same value, drops the three cached gated commands and
            // raises change notifications for them. Bindings then fetch new commands whose
            // CanExecute sees the new flag.
            set { isEnable = value;
                phoneBookCommand = null;
                callReportsCommand = null; 
                phoneCallCommand = null;            
                OnPropertyChanged("PhoneBookCommand");
                OnPropertyChanged("CallReportsCommand");
                OnPropertyChanged("PhoneCallCommand");
                }
        }
        #endregion Properties

      
        #region Handler Methods

        /// <summary>
        /// Validate phone nuber
        /// </summary>
        public static bool ValidateNumber(string currentNumber)
        {
            // Null and empty input is rejected before the regex runs.
            if (string.IsNullOrEmpty(currentNumber)) return false;
            
            string pattern;
            // The first alternative needs at least two characters: one from the leading bracketed
            // set, such as '+' or a digit, then any spaces or digits, and a final digit. For
            // example, "+359 88 123" matches. The second alternative accepts short codes such as
            // "*101#".
            pattern = @"^[\+\d{1,3}|0\d{2,3}][\s|\d]*\d$|^\*\d+#$";

           if (Regex.IsMatch(currentNumber, pattern))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks setting file
        /// </summary>
        public void CheckSettings()
        {
            // The checker is built from the loaded settings. It tests the database settings and
            // the connection service together.
            CheckConnectionService checkConnection =
                new CheckConnectionService(config);

            // There are three outcomes. true means the settings work. false opens the settings
            // dialog as usual. null also clears the stored credentials and shows a warning in
            // CreateSettingsView.
            bool? dbConnectionSucceed =
                checkConnection.IsCorrectSettings(
                connectionService, new BaseConfiguration
                {
                    DatabaseName = config.DatabaseName,
                    DatabasePath = config.DatabasePath,
                    DatabaseType = config.DatabaseType,
                    Password = config.Password,
                    Server = config.Server,
                    SynchronizedProgram = config.SynchronizedProgram,
                    Username = config.Username
                });

            // The splash screen is closed before any settings dialog or message box can appear.
            Splasher.CloseSplash();

            if (dbConnectionSucceed != true)
            {
                CreateSettingsView(dbConnectionSucceed);
            }
            else
            {
                // Only a successful check supplies the data layer. Otherwise dataLayer keeps its
                // current value.
                this.dataLayer = checkConnection.DataLayer;
            }
        }

        /// <summary>
        /// Handler for CallReportsCommand 
        /// </summary>
        /// <param name="obj">Command parameter</param>
        private void HandleCallReportsCommand(object obj)
        {   
            // An already loaded reports window is reused. Otherwise a new view model is read from
            // the serialization file each time the window is opened.
            if (this.callReportsView == null || !this.callReportsView.IsLoaded)
            {
                this.serializer = new XmlSerializer(typeof(CallReportsViewModel));
                using (StreamReader streamReader = new StreamReader(CallReportsViewModel.CallReportSerializationFile))
                {
                    this.callReportsViewModel = (CallReportsViewModel)this.serializer.Deserialize(streamReader);
                }

                // Callbacks let the reports window open a prefilled phone call window or start an
                // outgoing call through this class.
                this.callReportsViewModel.NewPhoneCallView = new Action<string>(this.OpenNewPhoneCallView);
                this.callReportsViewModel.NewCall = new Action<string>(this.NewCallRaised);
            
                // This check runs before CloseAllWindows below. It therefore reflects whether an
                // incoming call window was open when the command ran.
                if (this.incommingCallView != null && this.incommingCallView.IsLoaded)
                {
                    this.callReportsViewModel.IsEnabledCallButton = false;
                }
                
                // The data layer and connection must be in place before Initialize is called on
                // the reports view model.
                this.callReportsViewModel.DataLayer = this.dataLayer;
                this.callReportsViewModel.PortConnection = this.connectionService;
                this.CloseAllWindows();
                this.callReportsViewModel.Initialize();
                this.callReportsView = new CallReportsView(this.callReportsViewModel);
                this.callReportsView.Show();
                // Moving the mouse over the reports window ends the missed-call blinking.
                this.callReportsView.MouseMove += this.BlinkingService.StopBlinking;
            }

            // Brings an open but inactive reports window to the front, whether it was just created
            // or already existed.
            if (this.callReportsView != null && this.callReportsView.IsLoaded && this.callReportsView.IsActive == false)
            {
                this.callReportsView.Activate();
            }
        }

        /// <summary>
        /// Creates new IncommingCallView and check if number is already existed in database
        /// </summary>
        /// <param name="callNumber"></param>
        private void NewCallRaised(string callNumber)
        {
            // Hands the dialled number to the connection service for the outgoing call.
            this.connectionService.OutCommingCall = callNumber;
            // A customer matches when any of their three phone fields shares the last seven
            // characters with the number and the record is not marked deleted. The first such
            // customer wins.
            this.seekingCustomer = this.dataLayer.Customers.FirstOrDefault(x => (CheckPhone(x.Phone, callNumber) || CheckPhone(x.SecondPhone, callNumber) || CheckPhone(x.ThirdPhone, callNumber)) && x.IsDelete == false);

            if (this.seekingCustomer == null)
            {
                // An unknown number gets a new customer record with ID 0. The ring path uses ID 1
                // instead. The record is added to the in-memory collection here and not saved.
                this.seekingCustomer = new CustomerModel()
                {
                    Phone = callNumber,
                    ID = 0
                };

                this.dataLayer.Customers.Add(this.seekingCustomer);
            }

            // Invoke runs the window creation on the UI thread and waits for it, so the incoming
            // call window exists before the call buttons are disabled below.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.incommingCallView = new IncommingCallView(config);
                // The last argument is false here. The ring path in DataRecieved_ModemNotification
                // passes true.
                this.incommingCallViewModel = new IncommingCallViewModel(callNumber, this.connectionService, this.dataLayer, this.config, false);
                this.incommingCallView.DataContext = this.incommingCallViewModel;
                this.incommingCallViewModel.View = this.incommingCallView;
                this.incommingCallViewModel.NewPhoneCallView = new Action<string>(this.OpenNewPhoneCallView);
                this.incommingCallView.Show();
            }));

            // Disables the call buttons in each child window that was opened. IsEnable is not
            // changed here, unlike the ring path.
            if (this.contactList != null)
            {
                this.contactList.EnabledCallButton(false);
            }

            if (this.callReportsViewModel != null)
            {
                this.callReportsViewModel.IsEnabledCallButton = false;
            }

            if (this.phoneCallViewModel != null)
            {
                this.phoneCallViewModel.IsEnabledCallButton = false;
            }
        }

        /// <summary>
        /// Check that number from database and event number are identical
        /// </summary>
        private bool CheckPhone(string dbPhone, string callNumber)
        {
            // Both numbers are trimmed and need at least seven characters. Only their last seven
            // characters are compared. For example, "+359 88 1234567" and "0881234567" both end in
            // "1234567" and match. "123 4567" ends in "23 4567" and does not match "1234567". A
            // null dbPhone returns false, but callNumber must not be null.
            if (dbPhone != null && dbPhone.Trim().Length >= 7 && callNumber.Trim().Length >= 7 && dbPhone.Trim().Substring(dbPhone.Trim().Length - 7, 7) == callNumber.Trim().Substring(callNumber.Trim().Length - 7, 7))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handler for PhoneBookCommand 
        /// </summary>
        /// <param name="obj">Command parameter</param>
        private void HandlePhoneBookCommand(object obj)
        {
            // The phone book is rebuilt only when it is not currently loaded. Other secondary
            // windows are closed first.
            if (this.contactList == null || !this.contactList.IsLoaded)
            {
                this.CloseAllWindows();
                this.contactList = new ContactService(this.dataLayer, this.config);
                // Gives the phone book the connection and the two callbacks, so calls and
                // prefilled phone call windows started there go through this class.
                this.contactList.ShowPhoneBook(
                    true,
                    this.connectionService,
                    new Action<string>(this.NewCallRaised),
                    new Action<string>(this.OpenNewPhoneCallView));

                // Call buttons in the new phone book stay disabled while an incoming call window
                // is loaded.
                if (this.incommingCallView != null && this.incommingCallView.IsLoaded)
                {
                    this.contactList.EnabledCallButton(false);
                }
            }

            // Brings an open phone book window forward, whether it is new or already existed.
            if (this.contactList != null && this.contactList.IsLoaded)
            {
                this.contactList.Activate();
            }
        }
        
        /// <summary>
        /// Handler for ShowInfoCommand 
        /// </summary>
        /// <param name="obj">Command parameter</param>
        private void HandleShowInfoCommand(object obj)
        {
            // Other windows are not closed first, so the info window can appear over them. Its
            // view model closes it after its own 10-second timer.
            if (this.infoView == null || !this.infoView.IsLoaded)
            {
                this.infoView = new ShowInfoView();
                this.infoViewModel = new ShowInfoViewModel(this.config.SelectedLocaIP);
                this.infoView.DataContext = this.infoViewModel;
                this.infoViewModel.View = this.infoView;
                this.infoView.Show();
            }

            if (this.infoView != null && this.infoView.IsLoaded && this.infoView.IsActive == false)
            {
                this.infoView.Activate();
            }
        }

        /// <summary>
        /// Handler for PhoneCallCommand 
        /// </summary>
        /// <param name="obj">Command parameter</param>
        private void HandlePhoneCallCommand(object obj)
        {
            // An open phone call window whose view model reports ForbidAnimation is thrown away.
            // The check below then builds a new one.
            if (this.phoneCallView != null && this.phoneCallView.IsLoaded)
            {
                if (this.phoneCallViewModel.ForbidAnimation == true)
                {
                    this.CloseAllWindows();
                    this.phoneCallView = null;
                }
            }

            // A new phone call window has no preset number. It is wired for both outgoing calls
            // and messages.
            if (this.phoneCallView == null || !this.phoneCallView.IsLoaded)
            {
                this.CloseAllWindows();
                this.phoneCallView = new PhoneCallView();
                this.phoneCallViewModel = new PhoneCallViewModel(false, string.Empty);              
                this.phoneCallViewModel.PortConnection = this.connectionService;
                this.phoneCallViewModel.NewCall = new Action<string>(this.NewCallRaised);
                this.phoneCallViewModel.NewMessage = new Action<string, string>(this.NewMessageSended);
                this.phoneCallView.DataContext = this.phoneCallViewModel;
                this.phoneCallViewModel.View = this.phoneCallView;
                this.phoneCallView.Show();
            }

            // Brings an open phone call window forward if it is not already active.
            if (this.phoneCallView != null && this.phoneCallView.IsLoaded && this.phoneCallView.IsActive == false)
            {
                this.phoneCallView.Activate();
            }
        }

        /// <summary>
        /// Opens PhoneCallView with given CallNumber
        /// </summary>
        private void OpenNewPhoneCallView(string number)
        {
            // Unlike the command handler, this does not close other windows. If a phone call
            // window is already loaded, it is only activated and the given number is not passed to
            // it.
            if (this.phoneCallView == null || !this.phoneCallView.IsLoaded)
            {
                this.phoneCallView = new PhoneCallView();
                // true with the number builds the view model prefilled with that number.
                this.phoneCallViewModel = new PhoneCallViewModel(true, number);
                this.phoneCallViewModel.PortConnection = this.connectionService;
                this.phoneCallViewModel.NewMessage = new Action<string, string>(this.NewMessageSended);
                this.phoneCallView.DataContext = this.phoneCallViewModel;
                this.phoneCallViewModel.View = this.phoneCallView;
                this.phoneCallView.Show();
                this.phoneCallView.Focus();
            }

            if (this.phoneCallView != null && this.phoneCallView.IsLoaded && this.phoneCallView.IsActive == false)
            {
                this.phoneCallView.Activate();
            }
        }

        /// <summary>
        /// Sends new message
        /// </summary>
        private void NewMessageSended(string callNumber, string text)
        {
            // Gives the recipient and the text to the connection service. The customer is then
            // resolved just as for an outgoing call. No window is opened.
            this.connectionService.OutCommingCall = callNumber;
            this.connectionService.TextMessage = text;
            this.seekingCustomer = this.dataLayer.Customers.FirstOrDefault(x => (CheckPhone(x.Phone, callNumber) || CheckPhone(x.SecondPhone, callNumber) || CheckPhone(x.ThirdPhone, callNumber)) && x.IsDelete == false);

            if (this.seekingCustomer == null)
            {
                this.seekingCustomer = new CustomerModel()
                {
                    Phone = callNumber,
                    ID = 0
                };

                // An unknown recipient becomes a new customer with ID 0. The record is added to
                // the collection here and not saved.
                this.dataLayer.Customers.Add(this.seekingCustomer);
            }
        }

        /// <summary>
        /// Handler for SettingsCommand 
        /// </summary>
        /// <param name="obj">Command parameter</param>
        private void HandleSettingsCommand(object obj)
        {
            // Passing true opens settings with the current credentials kept and the dialog
            // cancellable.
            this.CreateSettingsView(true);
        }

        /// <summary>
        /// DataRecieved's hendler for NotificationServiceEvent
        /// </summary>
        /// <param name="sender">Who triggered the event</param>
        /// <param name="e">Parameters of the event</param>
        private void DataRecieved_ModemNotification(object sender, DeviceNotificationEventArgs e)
        {
            // A null notification only refreshes the windows: the reports list is reset, and any
            // open incoming call window is closed. Nothing is saved and IsEnable is left
            // unchanged.
            if (e == null)
            {
                Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    if (this.callReportsView != null && this.callReportsView.IsLoaded)
                    {
                        // Sets Reports to null on the open reports view model and raises a Reports
                        // change on this view model.
                        this.callReportsViewModel.Reports = null;
                        this.OnPropertyChanged("Reports");
                    }

                    if (this.incommingCallView != null && this.incommingCallView.IsLoaded)
                    {
                        // Closing is delayed by two seconds inside CloseIncommingCallView. The
                        // call buttons come back on the same delay.
                        this.CloseIncommingCallView();
                        this.ChangeCallButtonStatus(true);
                    }
                }));

                return;
            }

            // The first ring: the caller is matched by the last seven characters and the number is
            // kept in currentPhone. The EndCall branch later uses seekingCustomer and currentPhone
            // to save the call.
            if (e.DeviceState == DeviceState.NewCall)
            {
                this.seekingCustomer = this.dataLayer.Customers.FirstOrDefault(x => (CheckPhone(x.Phone, e.PhoneNumber) || CheckPhone(x.SecondPhone, e.PhoneNumber) || CheckPhone(x.ThirdPhone, e.PhoneNumber)) && x.IsDelete == false);
                this.currentPhone = e.PhoneNumber;

                if (this.seekingCustomer == null)
                {
                    // An unknown caller becomes a new customer with ID 1, added to the in-memory
                    // collection.
                    this.seekingCustomer = new CustomerModel()
                    {
                        Phone = e.PhoneNumber,
                        ID = 1
                    };

                    this.dataLayer.Customers.Add(this.seekingCustomer);
                }
                else
                {
                    if (this.seekingCustomer.IsDelete)
                    {
                        this.seekingCustomer.Address = null;
                        this.seekingCustomer.City = null;
                        this.seekingCustomer.Email = null;
                        this.seekingCustomer.IsDelete = false;
                        this.seekingCustomer.IsChange = true;
                        this.seekingCustomer.Name = null;
                        this.seekingCustomer.Note = null;
                    }
                }

                // Window and command changes run on the UI thread through the dispatcher. Invoke
                // blocks until they finish.
                Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    // Turning IsEnable off disables the phone book, reports and phone call
                    // commands for the length of the call.
                    this.IsEnable = false;
                    this.incommingCallView = new IncommingCallView(config);
                    // The last argument is true here. The outgoing call path passes false.
                    this.incommingCallViewModel = new IncommingCallViewModel(this.currentPhone, this.connectionService, this.dataLayer, this.config, true);
                    this.incommingCallView.DataContext = this.incommingCallViewModel;
                    this.incommingCallViewModel.View = this.incommingCallView;
                    this.incommingCallViewModel.NewPhoneCallView = new Action<string>(this.OpenNewPhoneCallView);
                    this.incommingCallView.Show();
                }));

                // Disabling takes effect at once. Only re-enabling is delayed.
                this.ChangeCallButtonStatus(false);
            }
            else if (e.DeviceState == DeviceState.EndCall)
            {
                // The incoming call view model is marked answered and its timer is stopped, if one
                // exists.
                if (this.incommingCallViewModel != null)
                {
                    this.incommingCallViewModel.IsCallAnswered = true;
                    this.incommingCallViewModel.StopTimer();
                }

                // Re-enables the three gated commands as soon as the end is reported.
                this.IsEnable = true;

                // The call record links to whichever customer the last call or message event
                // resolved. The call state comes from the notification.
                CallModel newCall = new CallModel(this.seekingCustomer, e);
                newCall.Program = config.SynchronizedProgram;
                this.dataLayer.Calls.Add(newCall);
                // Saves using currentPhone from the last ring or outgoing message event, not the
                // number in this notification.
                this.dataLayer.SaveChanges(this.currentPhone);
             
                // Refreshes any open reports list. Any open incoming call window is closed two
                // seconds later.
                Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    if (this.callReportsView != null && this.callReportsView.IsLoaded)
                    {
                        this.callReportsViewModel.Reports = null;
                        this.OnPropertyChanged("Reports");
                    }

                    if (this.incommingCallView != null && this.incommingCallView.IsLoaded)
                    {
                        this.CloseIncommingCallView();
                        this.ChangeCallButtonStatus(true);
                    }
                }));

                // With no earlier ring there is no incoming view model to mark; a missed call
                // still blinks.
                if (this.incommingCallViewModel != null && newCall.CallState == ThreeGCallState.Reject)
                {
                    // This runs after the dispatcher block, but the window closes only after the
                    // two-second delay, so the flag is set while the view model is still in use.
                    this.incommingCallViewModel.IsCallRejected = true;
                }

                if (newCall.CallState == ThreeGCallState.Missed)
                {
                    if (this.incommingCallViewModel != null)
                    {
                        this.incommingCallViewModel.IsCallMissed = true;
                    }
                    // A missed call starts the blinking icon even when no incoming call view model
                    // exists. Opening the reports window or any command that closes windows stops
                    // it again.
                    this.BlinkingService.StartBlinking();                  
                }
            }
            else if (e.DeviceState == DeviceState.AnswerCall)
            {
                if (this.incommingCallViewModel != null)
                {
                    // The accept command is run with a throwaway parameter, and then the call is
                    // marked answered.
                    this.incommingCallViewModel.AcceptCommand.Execute(new object());
                    this.incommingCallViewModel.IsCallAnswered = true;          
                }
            }

            // This is a separate if rather than else-if, so these dongle states are checked after
            // the branches above. The call view model is marked only when one exists.
            if (e.DeviceState == DeviceState.AnswerCallFromDongle && this.incommingCallViewModel != null)
            {
                this.incommingCallViewModel.IsCallPickedUp = true;
                this.incommingCallViewModel.StartTimer();
            }

            // This matches the EndCall branch, with three differences: it saves under the number
            // in this notification, it checks the GSM reject and missed states, and it does not
            // start the blinking icon.
            if (e.DeviceState == DeviceState.EndCallFromDongle)
            {
                if (this.incommingCallViewModel != null)
                {
                    this.incommingCallViewModel.IsCallAnswered = true;
                    this.incommingCallViewModel.StopTimer();
                }

                this.IsEnable = true;

                CallModel newCall = new CallModel(this.seekingCustomer, e);
                newCall.Program = config.SynchronizedProgram;
                this.dataLayer.Calls.Add(newCall);
                // Uses e.PhoneNumber rather than currentPhone, unlike the EndCall branch.
                this.dataLayer.SaveChanges(e.PhoneNumber);
          
                Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    if (this.callReportsView != null && this.callReportsView.IsLoaded)
                    {
                        this.callReportsViewModel.Reports = null;
                        this.OnPropertyChanged("Reports");
                    }

                    if (this.incommingCallView != null && this.incommingCallView.IsLoaded)
                    {
                        this.CloseIncommingCallView();
                        this.ChangeCallButtonStatus(true);
                    }
                }));

                if (this.incommingCallViewModel != null && newCall.CallState == ThreeGCallState.RejectGsm)
                {
                    this.incommingCallViewModel.IsCallRejected = true;
                }

                if (this.incommingCallViewModel != null && newCall.CallState == ThreeGCallState.MissedGsm)
                {
                    this.incommingCallViewModel.IsCallMissed = true;
                }
            }

            // An outgoing message is tied to its customer, or a new one, and saved at once. The
            // command gate and the windows are not changed.
            if (e.DeviceState == DeviceState.NewOutgoingMessage)
            {
                this.seekingCustomer = this.dataLayer.Customers.FirstOrDefault(x => (CheckPhone(x.Phone, e.PhoneNumber) || CheckPhone(x.SecondPhone, e.PhoneNumber) || CheckPhone(x.ThirdPhone, e.PhoneNumber)) && x.IsDelete == false);
                this.currentPhone = e.PhoneNumber;

                if (this.seekingCustomer == null)
                {
                    this.seekingCustomer = new CustomerModel()
                    {
                        Phone = e.PhoneNumber,
                        ID = 1
                    };

                    this.dataLayer.Customers.Add(this.seekingCustomer);
                }
                else
                {
                    if (this.seekingCustomer.IsDelete)
                    {
                        this.seekingCustomer.Address = null;
                        this.seekingCustomer.City = null;
                        this.seekingCustomer.Email = null;
                        this.seekingCustomer.IsDelete = false;
                        this.seekingCustomer.IsChange = true;
                        this.seekingCustomer.Name = null;
                        this.seekingCustomer.Note = null;
                    }
                }

                // The message record is built from the resolved customer and the notification, and
                // tagged with the configured program.
                MessageModel message = new MessageModel(this.seekingCustomer, e);
                message.Program = config.SynchronizedProgram;
                this.dataLayer.Messages.Add(message);
                // currentPhone was just set to this message's number, so the save uses it.
                this.dataLayer.SaveChanges(this.currentPhone);
            }
        }

        private void CloseIncommingCallView()
        {

            // Each caller runs this inside a Dispatcher.Invoke block, so the timer belongs to the
            // UI thread's dispatcher. Stopping it in Tick makes it fire once, after two seconds.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(2);
            timer.Start();
            timer.Tick += (object sender, EventArgs args) =>
            {
                // The field is read when the timer fires, not when it is started. It is therefore
                // whichever incoming call view model is current two seconds later.
                this.incommingCallViewModel.CloseWindowsAction.Invoke();
                timer.Stop();
            };
        }

        /// <summary>
        /// true re-enables the call buttons after two seconds, to match the delayed close of the
        /// incoming call window. false disables them at once.
        /// </summary>
        private void ChangeCallButtonStatus(bool status)
        {
            if (status == true)
            {
                // Only this branch creates a DispatcherTimer. Every call that passes true is made
                // inside a Dispatcher.Invoke block, so the timer belongs to the UI thread's
                // dispatcher.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(2);
                timer.Start();
                timer.Tick += (object sender, EventArgs arg) =>
                {
                    if (this.callReportsViewModel != null)
                    {
                        this.callReportsViewModel.IsEnabledCallButton = status;
                    }

                    if (this.contactList != null)
                    {
                        this.contactList.EnabledCallButton(status);
                    }

                    // phoneCallViewModel is non-null whenever phoneCallView is, because every
                    // place that creates the view also creates the view model.
                    if (this.phoneCallView != null)
                    {
                        this.phoneCallViewModel.IsEnabledCallButton = status;
                    }
                    timer.Stop();
                };
            }
            else
            {

                // The false branch runs on the caller's thread, including the ring path outside
                // the dispatcher.
                if (this.callReportsViewModel != null)
                {
                    this.callReportsViewModel.IsEnabledCallButton = status;
                }

                if (this.contactList != null)
                {
                    this.contactList.EnabledCallButton(status);
                }

                if (this.phoneCallView != null)
                {
                    this.phoneCallViewModel.IsEnabledCallButton = status;
                }
            }
        }

        /// <summary>
        /// Creates SettingsView
        /// </summary>
        private void CreateSettingsView(bool? dbConnectionSucceed)
        {
            // The gated commands are turned off and the current connection is closed before the
            // dialog opens.
            this.IsEnable = false;
            if (this.connectionService != null)
            {
                this.connectionService.Close();
            }

            // The settings view model gets this instance through IMain. This is how it can swap in
            // a new ConnectionService or DataBase.
            SettingsViewModel settingsViewModel = new SettingsViewModel(
                this.config,
                this);

            // null comes from a failed settings check. It blanks the stored credentials, makes the
            // dialog impossible to cancel, and warns the user before showing it.
            if (dbConnectionSucceed == null)
            {
                settingsViewModel.Username = string.Empty;
                settingsViewModel.Password = string.Empty;
                settingsViewModel.Server = string.Empty;
                settingsViewModel.CanNotCancelled = true;
                string incorrectMessage =
                Translator.GetString("strSettingsMessageIncorrectBaseRecord");
                MessageBox.Show(
                    incorrectMessage,
                    Translator.GetString("strAttention"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Question,
                     MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly);
            }

            this.CloseAllWindows();
            SettingsView settingsView = new
                SettingsView();
            settingsViewModel.View = settingsView;
            settingsView.DataContext = settingsViewModel;
            // ShowDialog blocks until the settings window closes.
            settingsView.ShowDialog();
            // If the settings view model still has CanNotCancelled set when the dialog closes, the
            // gated commands stay off. With the null path above, that means they stay off unless
            // the dialog clears the flag.
            this.IsEnable = !settingsViewModel.CanNotCancelled;
        }

        /// <summary>
        /// Close all windows expect the main one
        /// </summary>
        private void CloseAllWindows()
        {
            // Counts down so the remaining indexes stay valid as closed windows leave the
            // collection. Index 0, the first window in the collection, is not closed.
            for (int i = Application.Current.Windows.Count - 1; i > 0; i--)
            {
                Application.Current.Windows[i].Close();
            }

            // Closing the windows also ends any missed-call blinking.
            this.BlinkingService.StopBlinking();
        }

        /// <summary>
        /// Handler for ExitCommand ToolStripMenuItems
        /// </summary>
        /// <param name="obj">Command parameter</param>
        private void HandleExitCommand(object obj)
        {
            string exitMessage;

            // When the connection still reports waiting messages, the exit prompt uses a different
            // text.
            if (this.connectionService != null
                && this.connectionService.WaitingMessages > 0)
            {
                exitMessage = Translator.GetString("strExitMessage");
            }
            else
            {
                exitMessage = Translator.GetString("strCloseMessage");
            }

            MessageBoxResult dialogResult = MessageBox.Show(
                exitMessage,
                Translator.GetString("strExit"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.Yes,
                MessageBoxOptions.DefaultDesktopOnly);

            // Only Yes closes the device connection and then shuts the application down. No keeps
            // everything running.
            if (dialogResult == MessageBoxResult.Yes)
            {
                this.connectionService.Close();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Handler for CanExecute for the all MainMenu ToolStripMenuItems
        /// </summary>
        /// <param name="obj">Command parameter</param>
        private bool HandleCanExecuteCommand(object obj)
        {
            // The phone book, reports and phone call commands are available only while IsEnable is
            // true and the connection reports a SIM.
            return this.IsEnable
                && this.connectionService.HasSim;
        }

        /// <summary>
        /// Handler for AboutCommand
        /// </summary>
        /// <param name="obj">Command parameter</param>
        private void HandleAboutCommand(object obj)
        {
            if (this.aboutBoxView == null || !this.aboutBoxView.IsLoaded)
            {
                this.aboutBoxViewModel = new AboutBoxViewModel(this.config);

                this.aboutBoxView = new AboutBoxView();
                this.aboutBoxView.DataContext = this.aboutBoxViewModel;

                // ShowDialog blocks until the about box is closed.
                this.aboutBoxView.ShowDialog();
            }

            if (this.aboutBoxView != null && this.aboutBoxView.IsLoaded && this.aboutBoxView.IsActive == false)
            {
                this.aboutBoxView.Activate();
            }
        }
        #endregion Handler Methods
    }
}
