/*
 * Backs the settings dialog: the constructor copies every editable value from the shared Settings
 * object into bound properties, and edits are written back to it only when Save validates them.
 * Save and Cancel both build a connection service: a serial port service for the 3G modem, or
 * otherwise a TCP listener on the chosen local IPv4 address and port. CheckConnectionService then
 * checks that service together with the database settings. Its true/null/false result decides
 * whether the dialog closes, whether the helper gets the new connection and data layer, or whether
 * the helper's exit command runs. Changing the language switches the translator and thread
 * cultures and re-reads the translated combo-box labels. The remaining commands browse for files,
 * test the database, import customers and open a help page.
 */
using System.IO.Ports;
using System.Windows.Input;
using Translation = Telbebex.Framework.Core.Translation;
using RenbeTor.Behavior;
using RenbeTor.Helpers;
using RenbeTor.Services;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.DataLayers;
using RenbeTor.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;


namespace RenbeTor.ViewModels
{
    class SettingsViewModel : BaseViewModel
    {
        #region Fields

        private ConnectionType selectedConnectionType;
        private LanguageEnum selectedLanguage;
        private Services.Settings config;
        private ICommand saveCommand;
        private ICommand cancelCommand;
        private USBDevice comusbport;
        /// <summary>
        /// Display texts keyed by enum value for combo boxes; the archive-period texts and the
        /// Others text start empty and are filled by ChangeDictionary from translations.
        /// </summary>
        private readonly Dictionary<ArchivePeriod, string> periodOfArchiveColection;
        private readonly Dictionary<ProgramsForSinchronization, string> availablePrograms; 
        private readonly Dictionary<DatabaseType, string> availableDatabaseType;
        private readonly Dictionary<ConnectionType, string> connectionTypeCollection; 
        private ArchivePeriod selectedArhivePeriod;
        private ProgramsForSinchronization selectedProgram;
        private ICommand browseCommand;
        private ICommand sinchronizeCommand;
        private ICommand testConnectionCommand;    
        private DatabaseType databaseType;
        private string databasePath;
        private string server;
        private string username;
        private string password;
        private string databaseName;
        private ICommand browseSynchroCommand;
        private string synhronizedPath;
        private ICommand helpCommand;
        /// <summary>
        /// Local IPv4 address handed to TCPListenerServiceAsync when the connection type is not the
        /// 3G modem.
        /// </summary>
        private string selectedLocaIP;
        private IMain helper;

        #endregion

        #region Constructor

        public SettingsViewModel(Services.Settings config, IMain helper)
        {
            this.helper = helper;
            periodOfArchiveColection = new Dictionary<ArchivePeriod, string>
                                           {
                                               {ArchivePeriod.Week, string.Empty},
                                               {ArchivePeriod.Month, string.Empty},
                                               {ArchivePeriod.Year, string.Empty}
                                           };
            availablePrograms = new Dictionary<ProgramsForSinchronization, string>
                                    {
                                        {ProgramsForSinchronization.Others, string.Empty},
                                        {ProgramsForSinchronization.WarehousePro, "Warehouse Pro"},
                                        {ProgramsForSinchronization.WarehouseLight, "Warehouse Light"}
                                    };
            availableDatabaseType = new Dictionary<DatabaseType, string>
                                        {
                                            {DatabaseType.MSAccess, "MS Access"},
                                            {DatabaseType.MSSqlServer, "MS SQL Server"}
                                        };
            connectionTypeCollection = new Dictionary<ConnectionType, string>
                                           {
                                               {ConnectionType.ThreeGModem, "3G modem"}, 
                                               {ConnectionType.WiFi, "Wi-Fi"}
                                           };
            this.config = config;
            // SelectedLanguage goes through its setter, so ChangeDictionary runs whenever the
            // saved language differs from the field's initial value, setting cultures and filling
            // the translated labels.
            SelectedConnectionType = this.config.Connection;
            SelectedLanguage = this.config.Language;

            SelectedProgram = this.config.SynchronizedProgram;
            DatabaseType = this.config.DatabaseType;
            DatabasePath = this.config.DatabasePath;
            Server = this.config.Server;
            DatabaseName = this.config.DatabaseName;
            Username = this.config.Username;
            Password = this.config.Password;
            SynhronizedPath = this.config.SynhronizedPath;

            // These two are written to fields directly, so no change notification is raised for
            // them.
            selectedArhivePeriod = this.config.PeriodIndex;
            comusbport = this.config.COMUSBPort;
            // The port is kept as text for the text box and parsed again with int.TryParse
            // wherever it is used; text that does not parse becomes 0.
            WiFiConnectionPort = this.config.SelectedPort.ToString();
            LocalIPs = GetLocalIPAddresses();
            // Falls back to the first local IPv4 address, or to null when the host has none.
            selectedLocaIP = this.config.SelectedLocaIP == null ? LocalIPs.FirstOrDefault() : this.config.SelectedLocaIP;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each read builds a new list from the dictionary, so raising PropertyChanged for it makes
        /// bound controls pick up relabelled entries.
        /// </summary>
        public List<KeyValuePair<ArchivePeriod, string>> PeriodOfArchiveColection
        {
            get { return periodOfArchiveColection.ToList(); }
        }

        public List<KeyValuePair<ProgramsForSinchronization, string>> AvailablePrograms
        {
            get { return availablePrograms.ToList(); }
        }

        public List<KeyValuePair<DatabaseType, string>> AvailableDatabaseType
        {
            get { return availableDatabaseType.ToList(); }
        }

        public List<KeyValuePair<ConnectionType, string>> ConnectionTypeCollection
        {
            get { return connectionTypeCollection.ToList(); }
        }

        public string WiFiConnectionPort { get; set; }

        public List<string> LocalIPs { get; private set; }

        public string SelectedLocaIP
        {
            get
            {
                // A null or empty selection is refilled from the saved setting on read, so
                // clearing it shows the stored address again.
                if (string.IsNullOrEmpty(selectedLocaIP))
                {
                    selectedLocaIP = config.SelectedLocaIP;
                }
                return selectedLocaIP;
            }
            set
            {
                selectedLocaIP = value;
                OnPropertyChanged("SelectedLocaIP");
            }
        }

        public bool CanNotCancelled { get; set; }

        /// <summary>
        /// Path relative to the startup folder; any language other than Russian or English,
        /// Bulgarian included, gets the Bulgarian page.
        /// </summary>
        private string HelpFile
        {
            get
            {
                switch (SelectedLanguage.Index)
                {
                    case Language.Russian:
                        return "Help/Russian.html";
                    case Language.English:
                        return "Help/English.html";
                    default:
                        return "Help/Bulgarian.html";
                }
            }
        }

        public ConnectionType SelectedConnectionType
        {
            get { return selectedConnectionType; }
            set
            {
                // Setters with an equality check skip notification when nothing changed;
                // SelectedProgram, DatabaseType and the path and credential setters always notify.
                if (selectedConnectionType != value)
                {
                    selectedConnectionType = value;
                    OnPropertyChanged("SelectedConnectionType");
                }
            }
        }

        public ProgramsForSinchronization SelectedProgram
        {
            get
            {
                return selectedProgram;
            }
            set
            {
                selectedProgram = value;
                OnPropertyChanged("SelectedProgram");
            }
        }

        public DatabaseType DatabaseType
        {
            get
            {
                return databaseType;
            }
            set
            {
                databaseType = value;
                OnPropertyChanged("DatabaseType");
            }
        }

        public string DatabasePath
        {
            get
            {
                return databasePath;
            }
            set
            {
                databasePath = value;
                OnPropertyChanged("DatabasePath");
            }
        }

        public string SynhronizedPath
        {
            get
            {
                return synhronizedPath;
            }
            set
            {
                synhronizedPath = value;
                OnPropertyChanged("SynhronizedPath");
            }
        }

        public string Server
        {
            get
            {
                // Empty values fall back to the saved setting, so a cleared field reads back as
                // the stored value and cannot be saved empty unless the stored value is empty too;
                // DatabaseName, Username and Password follow the same rule.
                if (string.IsNullOrEmpty(server))
                {
                    server = config.Server;
                }
                return server;
            }
            set
            {
                server = value;
                OnPropertyChanged("Server");
            }
        }

        public string DatabaseName
        {
            get
            {
                if (string.IsNullOrEmpty(databaseName))
                {
                    databaseName = config.DatabaseName;
                }
                return databaseName;
            }
            set
            {
                databaseName = value;
                OnPropertyChanged("DatabaseName");
            }
        }

        public string Username
        {
            get
            {
                if (string.IsNullOrEmpty(username))
                {
                    username = config.Username;
                }
                return username;
            }
            set
            {
                username = value;
                OnPropertyChanged("Username");
            }
        }

        public string Password
        {
            get
            {
                if (string.IsNullOrEmpty(password))
                {
                    password = config.Password;
                }
                return password;
            }
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }

        public ArchivePeriod SelectedArhivePeriod
        {
            get { return selectedArhivePeriod; }
            set
            {
                selectedArhivePeriod = value;
                OnPropertyChanged("SelectedArhivePeriod");
            }
        }

        public Services.Settings Config
        {
            get { return config; }
        }

        public LanguageEnum SelectedLanguage
        {
            get { return selectedLanguage; }
            // Raises no PropertyChanged for itself; ChangeDictionary instead switches cultures and
            // announces the relabelled lists and their selections.
            set
            {
                if (selectedLanguage != value)
                {
                    selectedLanguage = value;
                    ChangeDictionary();
                }
            }
        }

        public USBDevice COMUSBPort
        {
            get
            {
                return comusbport;
            }
            set
            {
                if (comusbport != value)
                {
                    comusbport = value;
                    OnPropertyChanged("COMUSBPort");
                }
            }
        }

        /// <summary>
        /// Each command is created lazily on first read and reused, like CloseCommand in the base
        /// class.
        /// </summary>
        public ICommand HelpCommand
        {
            get
            {
                if (helpCommand == null)
                {
                    helpCommand = new RelayCommand(HandleHelpCommand);
                }
                return helpCommand;
            }
        }

        public ICommand SinchronizeCommand
        {
            get
            {
                if (sinchronizeCommand == null)
                {
                    sinchronizeCommand = new RelayCommand(HandleSinchronizeCommand);
                }
                return sinchronizeCommand;
            }
        }

        public ICommand TestConnectionCommand
        {
            get
            {
                if (testConnectionCommand == null)
                {
                    testConnectionCommand = new RelayCommand(HandleTestConnectionCommand);
                }
                return testConnectionCommand;
            }
        }

        public ICommand BrowseSynchroCommand
        {
            get
            {
                if (browseSynchroCommand == null)
                {
                    browseSynchroCommand = new RelayCommand(HandleBrowseSynchroCommand);
                }
                return browseSynchroCommand;
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                if (browseCommand == null)
                {
                    browseCommand = new RelayCommand(HandleBrowseCommand);
                }
                return browseCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(HandleCancelCommand);
                }
                return cancelCommand;
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    saveCommand = new RelayCommand(HandleSaveCommand);
                }
                return saveCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resolves this machine's own host name through DNS and keeps only InterNetwork (IPv4)
        /// entries in the order returned; IPv6 addresses are dropped and the list may be empty.
        /// </summary>
        private List<string> GetLocalIPAddresses()
        {
            List<string> addresses = new List<string>();
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    addresses.Add(ip.ToString());
                }
            }

            return addresses;
        }

        private void HandleSaveCommand(object obj)
        {
            (Application.Current.MainWindow.DataContext as BaseViewModel).OnMouseBusy(true);
            // The wait cursor is counted on the main window's view model, so it is shared with
            // other busy calls there; it is released once IsCorrectSettings returns.
            var checkConnection = new CheckConnectionService(config);

            IConnectionService connect;
            // The connection is built from the edited values, not the saved ones, so a new port or
            // address is tried before anything is stored.
            switch (SelectedConnectionType)
            {
                case ConnectionType.ThreeGModem:
                    connect = new PortConnectionService(COMUSBPort, config.HasRecord);
                    break;
                default:
                    int port;
                    // A non-numeric port text leaves port at 0.
                    int.TryParse(WiFiConnectionPort, out port);
                    connect = new TCPListenerServiceAsync(SelectedLocaIP, port);
                    break;
            }

            // The database settings are checked from the edited fields as well; true leads to
            // saving, null to the database-record message, false to the port-record warning.
            bool? isCorrect = checkConnection.IsCorrectSettings(connect, new BaseConfiguration
            {
                DatabaseName = DatabaseName,
                DatabasePath = DatabasePath,
                DatabaseType = DatabaseType,
                Password = Password,
                Server = Server,
                SynchronizedProgram = SelectedProgram,
                Username = Username
            });

            (Application.Current.MainWindow.DataContext as BaseViewModel).OnMouseBusy(false);
            if (isCorrect == true)
            {
                // On success the dialog closes first; the open connection is then handed to the
                // helper rather than closed, and the data layer built by the check becomes the
                // helper's database.
                CloseWindowsAction();

                helper.ConnectionService = connect;

                helper.DataBase = checkConnection.DataLayer;
                // Edited values reach config only here and in the accepted-warning branch below;
                // until then config holds the previous settings, which Cancel relies on.
                config.COMUSBPort = COMUSBPort;
                config.Language = SelectedLanguage;
                config.PeriodIndex = SelectedArhivePeriod;
                config.Connection = SelectedConnectionType;
                config.Server = Server;
                config.DatabaseName = DatabaseName;
                config.SynhronizedPath = SynhronizedPath;
                config.DatabaseType = DatabaseType;
                config.DatabasePath = DatabasePath;

                config.SynchronizedProgram = SelectedProgram;
                config.Username = Username;
                config.Password = Password;
                config.SelectedLocaIP = SelectedLocaIP;
                int port;
                int.TryParse(WiFiConnectionPort, out port);
                config.SelectedPort = port;
            }
            else if (isCorrect == null)
            {
                // The connection is closed and the dialog stays open so the database fields can be
                // corrected; nothing is saved.
                string message = Translation.Translator.GetString("strSettingsMessageIncorrectBaseRecord");
                MessageBox.Show(message, Translation.Translator.GetString("strAttention"),
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                connect.Close();
            }
            else
            {
                // With a bad port the user may still keep the settings by answering Yes; No closes
                // the connection and leaves the dialog open with nothing saved.
                string message = Translation.Translator.GetString("strSettingsMessageIncorrectPortRecord");
                MessageBoxResult result = MessageBox.Show(
                    message, Translation.Translator.GetString("strAttention"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                {
                    connect.Close();
                }
                else
                {
                    // The dialog closes and the connection is closed rather than handed to the
                    // helper, but the data layer from the check is applied.
                    CloseWindowsAction();
                    connect.Close();

                    helper.DataBase = checkConnection.DataLayer;

                    // Stores the same values as the success branch except COMUSBPort, so the saved
                    // port stays as it was in config.
                    config.Language = SelectedLanguage;
                    config.PeriodIndex = SelectedArhivePeriod;
                    config.Connection = SelectedConnectionType;
                    config.Server = Server;
                    config.DatabaseName = DatabaseName;
                    config.SynhronizedPath = SynhronizedPath;
                    config.DatabaseType = DatabaseType;
                    config.DatabasePath = DatabasePath;

                    config.SynchronizedProgram = SelectedProgram;
                    config.Username = Username;
                    config.Password = Password;
                    config.SelectedLocaIP = SelectedLocaIP;
                    int port;
                    int.TryParse(WiFiConnectionPort, out port);
                    config.SelectedPort = port;
                }
            }
        }

        /// <summary>
        /// Sets the translator culture to the chosen language, then the thread cultures; a culture
        /// other than en-US, bg-BG or ru-RU gets bg-BG formatting while the translator keeps the
        /// chosen culture.
        /// </summary>
        private void ChangeDictionary()
        {
            Translation.Translator.Current.Culture = new CultureInfo(selectedLanguage.Culture);
            switch (selectedLanguage.Culture)
            {
                case "en-US":
                    InitializeCultureSettings("en-US");
                    break;
                case "bg-BG":
                    InitializeCultureSettings("bg-BG");
                    break;
                case "ru-RU":
                    InitializeCultureSettings("ru-RU");
                    break;
                default:
                    InitializeCultureSettings("bg-BG");
                    break;
            }
            // Labels are rewritten in place under the same keys, then both the list and the
            // selection are announced so combo boxes rebind and show the selected item with its
            // new text.
            periodOfArchiveColection[ArchivePeriod.Week] = Translation.Translator.GetString("strWeek");
            periodOfArchiveColection[ArchivePeriod.Month] = Translation.Translator.GetString("strMonth");
            periodOfArchiveColection[ArchivePeriod.Year] = Translation.Translator.GetString("strYear");
            OnPropertyChanged("PeriodOfArchiveColection");
            OnPropertyChanged("SelectedArhivePeriod");

            // Only Others is translated; the two product names stay fixed.
            availablePrograms[ProgramsForSinchronization.Others] = Translation.Translator.GetString("strOthers");
            OnPropertyChanged("AvailablePrograms");
            OnPropertyChanged("SelectedProgram");
        }

        /// <summary>
        /// Builds two cultures from one name. The UI culture keeps its own date and time patterns
        /// but uses '.' for decimals, a space for grouping and '-' as sign. The formatting culture
        /// also forces dd.MM.yyyy dates and 24-hour HH:mm:ss times; for example, 1234.5 with format
        /// N1 gives "1 234.5" under any of the three cultures.
        /// </summary>
        private void InitializeCultureSettings(string culture)
        {
            CultureInfo info = new CultureInfo(culture);
            CultureInfo currentInfo = new CultureInfo(culture);

            info.NumberFormat.NumberDecimalSeparator = ".";
            info.NumberFormat.CurrencyDecimalSeparator = ".";
            info.NumberFormat.NumberGroupSeparator = " ";
            info.NumberFormat.NegativeSign = "-";
            
            info.DateTimeFormat.DateSeparator = currentInfo.DateTimeFormat.DateSeparator;
            info.DateTimeFormat.ShortDatePattern = currentInfo.DateTimeFormat.ShortDatePattern;
            info.DateTimeFormat.TimeSeparator = currentInfo.DateTimeFormat.TimeSeparator;
            info.DateTimeFormat.ShortTimePattern = currentInfo.DateTimeFormat.ShortTimePattern;

            // Both cultures are set on the calling thread only; other threads keep their own.
            Thread.CurrentThread.CurrentUICulture = info;

            CultureInfo formatInfo = new CultureInfo(culture);

            formatInfo.NumberFormat.NumberDecimalSeparator = ".";
            formatInfo.NumberFormat.CurrencyDecimalSeparator = ".";
            formatInfo.NumberFormat.NegativeSign = "-";
            formatInfo.NumberFormat.NumberGroupSeparator = " ";

            formatInfo.DateTimeFormat.DateSeparator = ".";
            formatInfo.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
            formatInfo.DateTimeFormat.LongDatePattern = "dd.MM.yyyy";
            formatInfo.DateTimeFormat.TimeSeparator = ":";
            formatInfo.DateTimeFormat.ShortTimePattern = "HH:mm:ss";
            formatInfo.DateTimeFormat.LongTimePattern = "HH:mm:ss";

            // CurrentCulture drives number and date formatting and parsing on this thread, so
            // values typed or shown afterwards follow the forced patterns.
            Thread.CurrentThread.CurrentCulture = formatInfo;
        }

        private void HandleBrowseCommand(object obj)
        {
            // No filter is set, so any file can be chosen as the database path; cancelling leaves
            // DatabasePath unchanged.
            var open = new OpenFileDialog();
            bool? result = open.ShowDialog();

            if (result == true)
            {
                string path = open.FileName;
                DatabasePath = path;
            }
        }

        private void HandleBrowseSynchroCommand(object obj)
        {
            var open = new OpenFileDialog();
            open.Filter = "Text (MS-DOS)(*.txt)|*.txt | Excel file (2007 format *.xlsx)|*.xlsx | Excel file (97-2003 format *.xls)|*.xls";
            // Offers text and Excel files; cancelling leaves SynhronizedPath unchanged.
            bool? result = open.ShowDialog();

            if (result == true)
            {
                string path = open.FileName;
                SynhronizedPath = path;
            }
        }

        /// <summary>
        /// Discards edits, but still rebuilds and checks a connection from the saved config, so the
        /// helper ends up with a fresh connection service whatever the outcome.
        /// </summary>
        private void HandleCancelCommand(object obj)
        {
            (Application.Current.MainWindow.DataContext as BaseViewModel).OnMouseBusy(true);
            var checkConnection = new CheckConnectionService(config);
            switch (config.Connection)
            {
                case ConnectionType.ThreeGModem:
                    // The new service is put on the helper before validation, so it replaces the
                    // previous one even when the check fails.
                    helper.ConnectionService = new PortConnectionService(config.COMUSBPort, config.HasRecord);
                                    break;
                default:
                    int port;
                    int.TryParse(config.SelectedPort.ToString(), out port);
                    helper.ConnectionService = new TCPListenerServiceAsync(config.SelectedLocaIP, port);
                    break;
            }

            bool? isCorrect = checkConnection.IsCorrectSettings(helper.ConnectionService, new BaseConfiguration
            {
                DatabaseName = config.DatabaseName,
                DatabasePath = config.DatabasePath,
                DatabaseType = config.DatabaseType,
                Password = config.Password,
                Server = config.Server,
                SynchronizedProgram = config.SynchronizedProgram,
                Username = config.Username
            });

            (Application.Current.MainWindow.DataContext as BaseViewModel).OnMouseBusy(false);

            // Unlike Save, a failed check never leaves the dialog open for correction: a bad
            // database record runs the helper's exit command, and so does answering No to the port
            // warning.
            if (isCorrect == true)
            {
                CloseWindowsAction();
            }
            else if (isCorrect == null)
            {
                string message = Translation.Translator.GetString("strSettingsMessageIncorrectBaseRecord");
                MessageBox.Show(message, Translation.Translator.GetString("strAttention"),
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                helper.ExitCommand.Execute(null);
                // Returning skips the translator culture reset at the end.
                return;
            }
            else
            {
                string message = Translation.Translator.GetString("strSettingsMessageIncorrectPortRecord");
                MessageBoxResult result = MessageBox.Show(
                    message, Translation.Translator.GetString("strAttention"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.No)
                {
                    helper.ConnectionService.Close();
                    helper.ExitCommand.Execute(null);
                    return;
                }
                else
                {
                    CloseWindowsAction();
                    helper.ConnectionService.Close();

                    // Answering Yes keeps the now closed connection service on the helper and
                    // applies the data layer from the check.
                    helper.DataBase = checkConnection.DataLayer;
                }
            }
            // Language changes made while the dialog was open switched the translator; this puts
            // it back to the saved language once the dialog has closed.
            Translation.Translator.Current.Culture = new CultureInfo(config.Language.Culture);
        }

        private void HandleTestConnectionCommand(object obj)
        {
            // Tests only the database, from the edited fields: MS Access uses just the file path,
            // any other type uses server, credentials and database name.
            var db = new DBDataLayer(config);
            try
            {
                if (DatabaseType == DatabaseType.MSAccess)
                {
                    db.DB = new Database(DatabasePath);
                }
                else
                {
                    db.DB = new Database(Server, Username, Password, DatabaseName, DatabaseType);
                }
                if (db.DB.TestConnection())
                {
                    string message = Translation.Translator.GetString("strSettingsMessageDataBaseConnectionSuccessful");
                    MessageBox.Show(message, Translation.Translator.GetString("strAttention"),
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                    // Returning skips the failure message that follows.
                    return;
                }
            }
            catch (Exception)
            {
            }
            // Reached both when TestConnection returns false and when any exception was thrown and
            // swallowed above.
            string message1 = Translation.Translator.GetString("strSettingsMessageIncorrectBaseRecord");
            MessageBox.Show(message1, Translation.Translator.GetString("strAttention"),
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void HandleSinchronizeCommand(object obj)
        {
            // The database comes from the saved config, while the import file comes from the
            // edited SynhronizedPath, so an unsaved database change is not used here.
            var db = new DataLayer(config);
            // LoadBase runs outside the try, so its exceptions are not handled by this method.
            db.LoadBase();
            try
            {
                // Customers are read with a tab as the field separator.
                db.SynchronizeCustomers(SynhronizedPath, '\t');
            }
            catch (FileNotFoundException)
            {
                string messageFileDaontExists = Translation.Translator.GetString("strFileDontExists");
                System.Windows.Forms.MessageBox.Show(messageFileDaontExists, Translation.Translator.GetString("strAttention"), MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }
            catch (FileFormatException)
            {
                // A fixed text is shown for a bad format instead of a translated string.
                var messageWrongFormatFile = "Грешен формат на файла";
                System.Windows.Forms.MessageBox.Show(messageWrongFormatFile, Translation.Translator.GetString("strAttention"), MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                return;
            }
            
            var message = Translation.Translator.GetString("strSettingsMessageCorrectSynhronized");
            // The shown text is the translated message, then the path, then "!".
            MessageBox.Show(string.Format("{0}{1}!", message, SynhronizedPath), Translation.Translator.GetString("strAttention"), MessageBoxButton.OK,
                            MessageBoxImage.Information);
        }

        private void HandleHelpCommand(object obj)
        {
            // Combines the application's startup folder with the language-specific page and passes
            // the full path to Process.Start.
            Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, HelpFile));
        }

        #endregion
    }
}
