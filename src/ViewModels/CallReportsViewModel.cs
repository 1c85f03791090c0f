/*
 * Keeps the list of recorded calls for a call-report window and narrows what the window shows
 * through up to five filter handlers on a WPF CollectionViewSource: free text, call direction,
 * call state, start date/time and end date/time. Each filter criterion is a bound property whose
 * setter calls ApplyFilter, which detaches and re-attaches the matching handler so the view runs
 * its filter again. Nothing is filtered until a ViewCollectionViewSourceMessageToken delivers the
 * view; assigning it attaches all the handlers except the text one. Initialize must run after
 * DataLayer is set and before the list, combo boxes or commands are used, because it creates the
 * contact and integration services. On window closing the dates, times and selected states are
 * written to an XML file, and the call, message, edit, send, refresh, help and reset commands act
 * on the current selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Messaging;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Behavior;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Helpers.Interfaces;
using RenbeTor.Services;

namespace RenbeTor.ViewModels
{
    using ApplicationForms= System.Windows.Forms.Application;

    /// <summary>
    /// XmlSerializer builds instances through the parameterless constructor and, of the members
    /// shown, writes FilterFromDate, FilterToDate, StateTimeFromTicks, StateTimeToTicks,
    /// SelectedState and SelectedPrimaryState. When these are read back, their setters run on an
    /// instance that has no view yet, so ApplyFilter does nothing at that point.
    /// </summary>
    [Serializable]
    public class CallReportsViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// File name only; CallReportSerializationFile joins it to the shared application-data
        /// folder.
        /// </summary>
        private const string CallReportSerializationFileName = "CallReport Serialize.xml";
        private IntegrationService integrationService;
        private ObservableCollection<CallViewModel> reports;
        private ICommand editCommand;
        private ICommand resetFilterCommand;
        private CallViewModel selectedItem;
        private bool hasOuterProgram;
        private ThreeGCallState selectedState;
        private PrimaryState selectedPrimaryState;
        /// <summary>
        /// Entries for the call-state combo box, rebuilt by DynamicSetComboBoxState for each
        /// direction. Every branch adds All first, and FilterByCallState treats the first key as
        /// "no state filter".
        /// </summary>
        private Dictionary<ThreeGCallState, string> stateFilter;
        /// <summary>
        /// Entries for the direction combo box, filled once in Initialize with All first, which
        /// FilterByPrimaryCallState treats as "no direction filter".
        /// </summary>
        private Dictionary<PrimaryState, string> primaryStateFilter;
        private ContactService contactService;
        private string filterText;
        private DateTime filterFromDate;
        private DateTime filterToDate;
        /// <summary>
        /// Each of these five flags is true while its handler is attached to CurrentView. The Add
        /// methods read the flag to decide whether to detach before attaching, and the Remove
        /// methods clear it.
        /// </summary>
        private bool canRemoveGeneralFilter;
        private bool canRemoveCallStateFilter;
        private bool canRemovePrimaryCallStateFilter;
        private bool canRemoveFromDateTimeFilter;
        private bool canRemoveToDateTimeFilter;
        /// <summary>
        /// Cached combo selection, resolved lazily in the SelectedItemCombo getter and passed on to
        /// integrationService.
        /// </summary>
        private IntegrationObject selectedItemCombo;
        private ICommand send;
        private ICommand helpCommand;
        private ICommand refreshCommand;
        private ICommand callCommand;
        private ICommand messageCommand;
        /// <summary>
        /// HandleCallCommand sets this to false after dialing; the public setter is the only way it
        /// returns to true.
        /// </summary>
        private bool isEnabledCallButton = true;
        /// <summary>
        /// Rewritten every time the CallReportSerializationFile getter runs.
        /// </summary>
        private static string callReportSerializationFile;  // excluded due to serialization
        /// <summary>
        /// Null until the view arrives by message; ApplyFilter does nothing while it is null.
        /// </summary>
        private CollectionViewSource currentView;   // excluded due to serialization
        
        // excluded due to serialization
        [XmlIgnore]
        public Action CloseAction;

        /// <summary>
        /// A zero TimeSpan counts as "not set". The StateTimeFrom and StateTimeTo getters replace
        /// it with 00:00:00 and 23:59:59.
        /// </summary>
        private TimeSpan stateTimeFrom;
        private TimeSpan stateTimeTo;
        private string comboBoxVisibility;
        private Regex regex = new Regex("[^0-9#*+]+");

        #endregion Fields

        #region Constructors

        /// <summary>
        /// There must always be a parameterless constructor!
        /// </summary>
        public CallReportsViewModel()
        {
        }

        #endregion Constructors

        #region Methods

        #region ICommand Properties

        /// <summary>
        /// Gets the CallCommand.
        /// </summary>
        /// <value>
        /// The call command.
        /// </value>
        public ICommand CallCommand
        {
            get
            {
                if (this.callCommand == null)
                {
                    // The SelectedItem setter clears this field and raises CallCommand, so the
                    // binding reads a new RelayCommand and CanExecute is checked against the new
                    // selection.
                    this.callCommand = new RelayCommand(HandleCallCommand, this.HandleCanExecuteOperation);
                }

                return this.callCommand;
            }
        }

        public ICommand MessageCommand
        {
            get
            {
                if (this.messageCommand == null)
                {
                    // Recreated after each selection change in the same way as CallCommand,
                    // sharing its CanExecute check.
                    this.messageCommand = new RelayCommand(this.HandleMessageCommand, this.HandleCanExecuteOperation);
                }

                return this.messageCommand;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new RelayCommand(HandleRefreshCommand);
                }
                return refreshCommand;
            }
        }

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

        public ICommand ResetFilterCommand
        {
            get
            {
                if (resetFilterCommand == null)
                {
                    resetFilterCommand = new RelayCommand(ResetFilters);
                }
                return resetFilterCommand;
            }
        }

        public ICommand EditCommand
        {
            get
            {
                if (editCommand == null)
                {
                    // The SelectedItem setter also replaces this command when the selection really
                    // changes, so the edit button re-checks CanExecute.
                    editCommand = new RelayCommand(HandleEditCommand, HandleCanExecute);
                }
                return editCommand;
            }
        }

        public ICommand SendCommand
        {
            get
            {
                if (send == null)
                {
                    send = new RelayCommand(HandleSendCommand);
                }
                return send;
            }
        }
        /// <summary>
        /// integrationService decides what to send and reports whether it succeeded. Only on
        /// success is the window raised.
        /// </summary>
        private void HandleSendCommand(object obj)
        {
            var isResult = this.integrationService.HandleSendCommand(obj);
            if (isResult)
            {
                // Setting Topmost to true and then false brings the window in front of others
                // once, without leaving it pinned above them.
                View.Topmost = true;
                View.Topmost = false;
            }
        }

        #endregion ICommand Properties

        #region Handled via converter

        [XmlIgnore]
        public bool IsEnabledCallButton
        {
            get { return isEnabledCallButton; }
            set
            {
                isEnabledCallButton = value;
                OnPropertyChanged("IsEnabledCallButton");
            }
        }

        #endregion Handled via converter

        #region Delegate properties

        /// <summary>
        /// Gets or sets the new call.
        /// </summary>
        /// <value>
        /// The new call.
        /// </value>
        [XmlIgnore]
        public Action<string> NewCall { get; set; }

        /// <summary>
        /// Gets or sets the new phone call view.
        /// </summary>
        /// <value>
        /// The new phone call view.
        /// </value>
        [XmlIgnore]
        public Action<string> NewPhoneCallView { get; set; }

        /// <summary>
        /// Gets or sets the port connection.
        /// </summary>
        /// <value>
        /// The port connection.
        /// </value>
        [XmlIgnore]
        public IConnectionService PortConnection { get; set; }

        #endregion Delegate properties

        #region SERIALIZATION PROPERTIES

        /// <summary>
        /// Gets the call report serialization file.
        /// </summary>
        /// <value>
        /// The call report serialization file.
        /// </value>
        [XmlIgnore]
        public static string CallReportSerializationFile
        {
            get
            {
                // Each read rebuilds the path under CommonApplicationData and creates the folder
                // if needed, so the writer in OnWindowClosing never meets a missing directory.
                var serializationDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Telbebex\\CallMi", "Serializations");
                if (!Directory.Exists(serializationDirectoryPath))
                {
                    Directory.CreateDirectory(serializationDirectoryPath);
                }
                callReportSerializationFile = Path.Combine(serializationDirectoryPath, CallReportSerializationFileName);
                // A missing file is created as an XML document holding only an empty
                // CallReportsViewModel root. That root name matches the one XmlSerializer uses for
                // this type, so the file always has a root element a reader of this type can start
                // from.
                if (!File.Exists(callReportSerializationFile))
                {
                    // Create the document.
                    var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("CallReportsViewModel"));
                    doc.Save(callReportSerializationFile);
                }

                return callReportSerializationFile;
            }
        }

        [XmlIgnore]
        public IDataLayer DataLayer { get; set; }

        #endregion SERIALIZATION PROPERTIES

        [XmlIgnore]
        private string HelpFile
        {
            get
            {
                // Relative to the application's startup folder (see HandleHelpCommand). Any
                // language other than Russian or English falls back to the Bulgarian page.
                switch (this.Config.Language.Index)
                {
                    case Language.Russian: return "Help/Russian.html";
                    case Language.English: return "Help/English.html";
                    default: return "Help/Bulgarian.html";
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has outer program.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has outer program; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool HasOuterProgram
        {
            get
            {
                // Any SynchronizedProgram value other than Others (the own store) counts as having
                // an outer program.
                if (this.Config.SynchronizedProgram == ProgramsForSinchronization.Others)
                {
                    this.hasOuterProgram = false;
                }
                else
                {
                    this.hasOuterProgram = true;
                }
                return hasOuterProgram;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the current culture information.
        /// </summary>
        /// <value>
        /// The current culture information.
        /// </value>
        [XmlIgnore]
        public string CurrentCultureInfo
        {
            get { return Thread.CurrentThread.CurrentCulture.ToString(); }
        }

        [XmlIgnore]
        public Settings Config
        {
            get
            {
                // Requires DataLayer to be assigned first; otherwise this read throws, and so does
                // every member that reads Config.
                return this.DataLayer.Config;
            }
        }

        /// <summary>
        /// Gets the state filter.
        /// </summary>
        /// <value>
        /// The state filter.
        /// </value>
        [XmlIgnore]
        public ObservableCollection<KeyValuePair<ThreeGCallState, string>> StateFilter
        {
            get
            {
                // Returns a new copy on each read. Raising "StateFilter" therefore hands the combo
                // box a fresh list, and FilterByCallState builds a copy for every item it checks.
                return new ObservableCollection<KeyValuePair<ThreeGCallState, string>>(this.stateFilter);
            }
        }

        /// <summary>
        /// Gets the PrimaryState filter.
        /// </summary>
        /// <value>
        /// The PrimaryState filter.
        /// </value>
        [XmlIgnore]
        public List<KeyValuePair<PrimaryState, string>> PrimaryStateFilter
        {
            get
            {
                // Also a new list on every read; FilterByPrimaryCallState reads it for each item.
                return this.primaryStateFilter.ToList();
            }
        }

        [XmlIgnore]
        public List<IntegrationObject> ComboBox
        {
            get
            {
                // integrationService exists only after Initialize, so reading this earlier throws.
                return integrationService.Combo;
            }
        }

        [XmlIgnore]
        public IntegrationObject SelectedItemCombo
        {
            get
            {
                if (selectedItemCombo == null)
                {
                    // Picks the entry whose Parameter equals Config.ActionIndex, or else the first
                    // entry. With an empty list the result is null, and the lookup is tried again
                    // on the next read.
                    selectedItemCombo = integrationService.Combo.Find(x => x.Parameter == this.DataLayer.Config.ActionIndex)
                                        ?? integrationService.Combo.FirstOrDefault();
                }
                return selectedItemCombo;
            }
            set
            {
                 selectedItemCombo = value;
                 // integrationService is null before Initialize, and deserialization or early
                 // bindings may set this property before then.
                 if (integrationService != null)
                 {
                     integrationService.SelectedItem = value;
                 }
                 OnPropertyChanged("SelectedItemCombo");
            }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        [XmlIgnore]
        public CallViewModel SelectedItem
        {
            get
            {
                return this.selectedItem;
            }
            set
            {
                // Null, or the item already selected, leaves the selection as it is but still
                // falls through to the command reset below.
                if (value != null && value != this.selectedItem)
                {
                    this.selectedItem = value;
                    if (value != null)
                    {
                        // The integration service works on the customer of the selected call, so
                        // it must follow every real selection change.
                        integrationService.Customer = value.Person;
                    }
                    OnPropertyChanged("SelectedItem");
                    // add the observer
                    this.editCommand = new RelayCommand(HandleEditCommand, HandleCanExecute);
                    OnPropertyChanged("EditCommand");
                }
                // reset the commands
                this.callCommand = null;
                this.OnPropertyChanged("CallCommand");
                this.messageCommand = null;
                this.OnPropertyChanged("MessageCommand");
            }
        }
        /// <summary>
        /// Gets or sets the filter text.
        /// </summary>
        /// <value>
        /// The filter text.
        /// </value>
        [XmlIgnore]
        public string FilterText
        {
            get
            {
                // Null is turned into an empty string, so FilterByAll never meets null.
                // RemoveGeneralFilter sets null to mean "no text".
                if (this.filterText == null)
                {
                    this.filterText = string.Empty;
                }
                return this.filterText;
            }
            set
            {
                // Typing the same text again neither notifies nor filters. Any real change
                // re-applies the text filter right away; the first change is also what attaches
                // it.
                if (this.filterText == value)
                    return;

                this.filterText = value;
                this.OnPropertyChanged("FilterText");
                this.ApplyFilter(FilterField.General);
            }
        }

        /// <summary>
        /// Gets or sets the filter from date.
        /// </summary>
        /// <value>
        /// The filter from date.
        /// </value>
        [XmlElement("FilterFromDate")]
        public DateTime FilterFromDate
        {
            get
            {
                if (this.filterFromDate == default(DateTime))
                {
                    // Writing through the setter rather than the field means the first read of an
                    // unset date also notifies and re-applies the start filter. An unset date
                    // therefore means today at midnight.
                    this.FilterFromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                }
                return this.filterFromDate;
            }
            set
            {
                if (this.filterFromDate == value)
                    return;

                this.filterFromDate = value;
                this.OnPropertyChanged("FilterFromDate");
                this.ApplyFilter(FilterField.FromDateTime);
            }
        }

        /// <summary>
        /// Gets or sets the state time from.
        /// </summary>
        /// <value>
        /// The state time from.
        /// </value>
        [XmlIgnore]
        public TimeSpan StateTimeFrom
        {
            get
            {
                // The replacement equals zero, so the setter returns at once: an unset start time
                // acts as 00:00:00 without any notification.
                if (this.stateTimeFrom == default(TimeSpan))
                {
                    this.StateTimeFrom = new TimeSpan(0, 0, 0);
                }
                return this.stateTimeFrom;
            }
            set
            {
                if (this.stateTimeFrom == value)
                    return;

                this.stateTimeFrom = value;
                this.OnPropertyChanged("StateTimeFrom");
                this.ApplyFilter(FilterField.FromDateTime);
            }
        }

        /// <summary>
        /// Gets or sets the state time from ticks.
        /// </summary>
        /// <value>
        /// The state time from ticks.
        /// </value>
        [Browsable (false)]
        [XmlElement("StateTimeFrom")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long StateTimeFromTicks
        {
            // Writes the field directly, so restoring from XML neither notifies nor filters. Zero
            // ticks leaves the value unset, and the getter then reads it as midnight.
            set { this.stateTimeFrom = new TimeSpan(value); }
            get { return this.stateTimeFrom.Ticks; }
        }

        /// <summary>
        /// Gets or sets the filter to date.
        /// </summary>
        /// <value>
        /// The filter to date.
        /// </value>
        [XmlElement("FilterToDate")]
        public DateTime FilterToDate
        {
            get
            {
                if (this.filterToDate == default(DateTime))
                {
                    // Like the start date, an unset end date becomes today, written through the
                    // setter so the end filter is re-applied.
                    this.FilterToDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                }
                return this.filterToDate;
            }
            set
            {
                if (this.filterToDate == value)
                    return;

                this.filterToDate = value;
                this.OnPropertyChanged("FilterToDate");
                this.ApplyFilter(FilterField.ToDateTime);
            }
        }

        /// <summary>
        /// Gets or sets the state time to.
        /// </summary>
        /// <value>
        /// The state time to.
        /// </value>
        [XmlIgnore]
        public TimeSpan StateTimeTo
        {
            get
            {
                // An end time of exactly 00:00:00 cannot be kept: it reads back as 23:59:59. For
                // example, after a reset the end bound is today at 23:59:59.
                if (this.stateTimeTo == default(TimeSpan))
                {
                    this.StateTimeTo = new TimeSpan(23, 59, 59);
                }
                return this.stateTimeTo;
            }
            set
            {
                if (this.stateTimeTo == value)
                    return;

                this.stateTimeTo = value;
                this.OnPropertyChanged("StateTimeTo");
                this.ApplyFilter(FilterField.ToDateTime);
            }
        }

        /// <summary>
        /// Gets or sets the state time to ticks.
        /// </summary>
        /// <value>
        /// The state time to ticks.
        /// </value>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [XmlElement("StateTimeTo")]
        public long StateTimeToTicks
        {
            // Same direct write as StateTimeFromTicks; zero ticks later reads as 23:59:59.
            set { this.stateTimeTo = new TimeSpan(value); }
            get { return this.stateTimeTo.Ticks; }
        }

        /// <summary>
        /// Gets or sets the state of the selected.
        /// </summary>
        /// <value>
        /// The state of the selected.
        /// </value>
        [XmlElement("SelectedState")]
        public ThreeGCallState SelectedState
        {
            get
            {
                return this.selectedState;
            }
            set
            {
                // Writing All always notifies and re-applies, even when All is already selected.
                // This lets the combo box, CheckComboBoxVisibility and the reset force the state
                // list back to All; any other repeated value is ignored.
                if (selectedState == value && value != ThreeGCallState.All) // fixed set to "ALL" using the comboBox
                    return;

                selectedState = value;
                this.OnPropertyChanged("SelectedState");
                this.ApplyFilter(FilterField.CallState);
            }
        }

        /// <summary>
        /// Gets or sets the state of the selected PrimaryState.
        /// </summary>
        /// <value>
        /// The state of the selected PrimaryState.
        /// </value>
        [XmlElement("SelectedPrimaryState")]
        public PrimaryState SelectedPrimaryState
        {
            get
            {
                return this.selectedPrimaryState;
            }
            set
            {
                // Even an unchanged direction re-checks visibility, which forces SelectedState to
                // All when the direction is All.
                if (selectedPrimaryState == value)
                {
                    this.CheckComboBoxVisibility();
                    return;
                }

                selectedPrimaryState = value;
                this.OnPropertyChanged("SelectedPrimaryState");

                // Order matters here. Visibility first resets the state to All for direction All.
                // The state list is then rebuilt and the selection mapped into the new direction's
                // values before the direction filter runs.
                this.CheckComboBoxVisibility();
                // stateFilter is still null on a new instance, for example one built by
                // XmlSerializer, until Initialize calls DynamicSetComboBoxState.
                if (stateFilter != null)
                {
                    this.DynamicSetComboBoxState();
                }

                this.ApplyFilter(FilterField.PrimaryCallState);
            }
        }

        [XmlIgnore]
        public string ComboBoxVisibility
        {
            get { return comboBoxVisibility; }
            set
            {
                comboBoxVisibility = value;
                OnPropertyChanged("ComboBoxVisibility");
            }
        }

        [XmlIgnore]
        public ObservableCollection<CallViewModel> Reports
        {
            get
            {
                if (this.reports == null)
                {
                    // Loaded once from contactService, which Initialize creates. HandleEditCommand
                    // sets the field to null so the next read reloads, while CallsChange refills
                    // the existing collection in place.
                    this.reports = new ObservableCollection<CallViewModel>(this.contactService.GetAllCalls());
                }
                return this.reports;
            }
            set
            {
                this.reports = value;
                this.OnPropertyChanged("Reports");
            }
        }

        /// <summary>
        /// Gets or sets the current view.
        /// </summary>
        /// <value>
        /// The current view.
        /// </value>
        [XmlIgnore]
        private CollectionViewSource CurrentView
        {
            get
            {
                return this.currentView;
            }
            set
            {
                this.currentView = value; // important to set before calling the filter

                // call filter
                this.ApplyFilter(FilterField.PrimaryCallState);
                this.ApplyFilter(FilterField.CallState);
                this.ApplyFilter(FilterField.FromDateTime);
                this.ApplyFilter(FilterField.ToDateTime);
            }
        }

        #endregion Properties

        #region Init
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Each call adds one more CallsChange subscription. Everything below needs DataLayer
            // and Config to be set already.
            this.DataLayer.BaseChange += new EventHandler(this.CallsChange);
            this.primaryStateFilter = new Dictionary<PrimaryState, string>();
            this.contactService = new ContactService(this.DataLayer, this.Config);

            // all is actually comming and outgoing ever we have the key as default for the not changing state
            this.primaryStateFilter.Add(PrimaryState.All, Translator.GetString("strCallStateAll"));
            this.primaryStateFilter.Add(PrimaryState.Incomming, Translator.GetString("strCallStateIncomming"));
            this.primaryStateFilter.Add(PrimaryState.Outgoing, Translator.GetString("strCallStateOutgoing"));
            // Builds the state list for whatever direction is already selected, for example one
            // restored from XML; ApplyFilter does nothing yet because no view has arrived.
            this.DynamicSetComboBoxState();
            Messenger.Default.Register<ViewCollectionViewSourceMessageToken>(this, Handle_ViewCollectionViewSourceMessageToken);
            // Created last; SelectedItemCombo on the next line reads its Combo list to pick the
            // initial action.
            this.integrationService = new IntegrationService(this.DataLayer.Config);
            this.integrationService.SelectedItem = SelectedItemCombo;
        }
        #endregion Init

        #region Filter Methods

        /// <summary>
        /// Incoming calls offer Accept, Reject and Missed, while outgoing calls offer the Gsm
        /// variants of the same three. Direction All offers only All. The current state is then
        /// mapped into the new family: for example, AcceptGsm becomes Accept when switching to
        /// incoming. Any state with no counterpart becomes All.
        /// </summary>
        private void DynamicSetComboBoxState()
        {
            this.stateFilter = new Dictionary<ThreeGCallState, string>();
            if (this.SelectedPrimaryState == PrimaryState.Incomming)
            {
                this.stateFilter.Add(ThreeGCallState.All, Translator.GetString("strCallStateAll"));
                this.stateFilter.Add(ThreeGCallState.Accept, Translator.GetString("strCallStateAccept"));
                this.stateFilter.Add(ThreeGCallState.Reject, Translator.GetString("strCallStateReject"));
                this.stateFilter.Add(ThreeGCallState.Missed, Translator.GetString("strCallStateMissed"));

                // Notified before SelectedState changes, so the combo box already holds the new
                // entries when the selection is set.
                this.OnPropertyChanged("StateFilter");
                if (this.selectedState == ThreeGCallState.AcceptGsm)
                {
                    this.SelectedState = ThreeGCallState.Accept;
                    return;
                }
                if (this.selectedState == ThreeGCallState.MissedGsm)
                {
                    this.SelectedState = ThreeGCallState.Missed;
                    return;
                }
                if (this.selectedState == ThreeGCallState.RejectGsm)
                {
                    this.SelectedState = ThreeGCallState.Reject;
                    return;
                }
                this.SelectedState = ThreeGCallState.All;
            }
            else if (this.SelectedPrimaryState == PrimaryState.Outgoing)
            {
                this.stateFilter.Add(ThreeGCallState.All, Translator.GetString("strCallStateAll"));
                this.stateFilter.Add(ThreeGCallState.AcceptGsm, Translator.GetString("strCallStateAccept"));
                this.stateFilter.Add(ThreeGCallState.RejectGsm, Translator.GetString("strCallStateReject"));
                this.stateFilter.Add(ThreeGCallState.MissedGsm, Translator.GetString("strCallStateMissed"));

                this.OnPropertyChanged("StateFilter");
                if (this.selectedState == ThreeGCallState.Accept)
                {
                    this.SelectedState = ThreeGCallState.AcceptGsm;
                    return;
                }
                if (this.selectedState == ThreeGCallState.Missed)
                {
                    this.SelectedState = ThreeGCallState.MissedGsm;
                    return;
                }
                if (this.selectedState == ThreeGCallState.Reject)
                {
                    this.SelectedState = ThreeGCallState.RejectGsm;
                    return;
                }
                this.SelectedState = ThreeGCallState.All;
            }
            else
            {
                // No SelectedState change here: with direction All, CheckComboBoxVisibility has
                // already set it to All.
                this.stateFilter.Add(ThreeGCallState.All, Translator.GetString("strCallStateAll"));
                this.OnPropertyChanged("StateFilter");
            }
        }

        /// <summary>
        /// Handles the edit command.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void HandleEditCommand(object obj)
        {
            // Needs a selected row, which EditCommand's CanExecute requires. Clearing reports and
            // raising "Reports" makes the binding reload the list from contactService, so the
            // edited contact data shows.
            this.contactService.EditContact(selectedItem.Person.Customer, !IncommingCallViewModel.Flag);
            this.reports = null;
            this.OnPropertyChanged("Reports");
        }

        /// <summary>
        /// Filters the by call state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Data.FilterEventArgs"/> instance containing the event data.</param>
        private void FilterByCallState(object sender, FilterEventArgs e)
        {
            var item = e.Item as CallViewModel;
            if (item == null)
            {
                e.Accepted = false;
                return;
            }

            // All is the first key in every state list, so with All selected every item passes
            // this handler.
            if (selectedState == this.StateFilter.FirstOrDefault().Key)
                return;

            if (!item.CallState.Equals(selectedState))
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Filters the by PrimaryState.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Data.FilterEventArgs"/> instance containing the event data.</param>
        private void FilterByPrimaryCallState(object sender, FilterEventArgs e)
        {
            var item = e.Item as CallViewModel;
            if (item == null)
            {
                e.Accepted = false;
                return;
            }

            // PrimaryState.All is the first key added in Initialize, so direction All lets every
            // item through.
            if (selectedPrimaryState == this.PrimaryStateFilter.FirstOrDefault().Key)
                return;

            if (!item.PrimaryCallState.Equals(selectedPrimaryState))
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Filters the by all.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Data.FilterEventArgs"/> instance containing the event data.</param>
        private void FilterByAll(object sender, FilterEventArgs e)
        {
            var item = e.Item as CallViewModel;
            // A lowercased copy of the text makes the matches below case-insensitive; the text the
            // user typed stays as it is.
            string lowerFilterText = FilterText.ToLower();
            if (item == null)
            {
                e.Accepted = false;
                return;
            }

            // no text everything passes
            if (string.IsNullOrEmpty(lowerFilterText))
            {
                return;
            }

            // everything else
            if (!item.Person.Name.ToLower().Contains(lowerFilterText)
                && !item.Person.Phone.ToLower().Contains(lowerFilterText)
                && !item.IncommingCallTime.ToString().ToLower().Contains(lowerFilterText)
                && !item.AnswerCallTime.ToString().ToLower().Contains(lowerFilterText)
                && !item.Duration.ToString().Contains(lowerFilterText))
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Filters the by from date time.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Data.FilterEventArgs"/> instance containing the event data.</param>
        private void FilterByFromDateTime(object sender, FilterEventArgs e)
        {
            var item = e.Item as CallViewModel;
            if (item == null)
            {
                e.Accepted = false;
                return;
            }

            // The date is checked before the time. A call on a later day passes at any time, and a
            // call on an earlier day is hidden.
            if (item.IncommingCallTime.Date < this.FilterFromDate.Date)
            {
                e.Accepted = false;
                return;
            }

            // if we are on the same date we need to check the time too
            if (item.IncommingCallTime.Date == this.FilterFromDate.Date)
            {
                // Only on the start day does the time count. For example, with StateTimeFrom
                // 09:00, a call at 08:30 that day is hidden and one at 09:00 is shown.
                if (item.IncommingCallTime.TimeOfDay < this.StateTimeFrom)
                {
                    e.Accepted = false;
                }
            }
        }

        /// <summary>
        /// Filters the by to date time.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Data.FilterEventArgs"/> instance containing the event data.</param>
        private void FilterByToDateTime(object sender, FilterEventArgs e)
        {
            var item = e.Item as CallViewModel;
            if (item == null)
            {
                e.Accepted = false;
                return;
            }
            // check the date first, the time only on the same date
            if (item.IncommingCallTime.Date > this.FilterToDate.Date
                || (item.IncommingCallTime.Date == this.FilterToDate.Date && item.IncommingCallTime.TimeOfDay > this.StateTimeTo))
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// Applies the filter.
        /// </summary>
        /// <param name="field">The field.</param>
        private void ApplyFilter(FilterField field)
        {
            // While the view is absent, changes only update the properties. The CurrentView setter
            // replays the filters once the view arrives.
            if (this.CurrentView != null)
            {
                switch (field)
                {
                    case FilterField.General:
                        this.AddGeneralFilter();
                        break;
                    case FilterField.PrimaryCallState:
                        this.AddPrimaryCallStateFilter();
                        break;
                    case FilterField.CallState:
                        this.AddCallStateFilter();
                        break;
                    case FilterField.FromDateTime:
                        this.AddFromDateTimeFilter();
                        break;
                    case FilterField.ToDateTime:
                        this.AddToDateTimeFilter();
                        break;
                }
            }
        }

        /// <summary>
        /// Adds to to date filter.
        /// </summary>
        private void AddToDateTimeFilter()
        {
            // Removing and then adding the handler makes the view run its filter again with the
            // new criteria, and removing first keeps only one copy attached. Without the flag, the
            // first call attaches and sets it.
            if (this.canRemoveToDateTimeFilter)
            {
                this.CurrentView.Filter -= new FilterEventHandler(FilterByToDateTime);
                this.CurrentView.Filter += new FilterEventHandler(FilterByToDateTime);
            }
            else
            {
                // register property an extend the CurrentView variable
                this.CurrentView.Filter += new FilterEventHandler(FilterByToDateTime);
                this.canRemoveToDateTimeFilter = true;
            }
        }

        /// <summary>
        /// Adds the from date time filter.
        /// </summary>
        private void AddFromDateTimeFilter()
        {
            // Same detach and re-attach as the end-date filter, so a changed start date or time
            // takes effect.
            if (this.canRemoveFromDateTimeFilter)
            {
                this.CurrentView.Filter -= new FilterEventHandler(FilterByFromDateTime);
                this.CurrentView.Filter += new FilterEventHandler(FilterByFromDateTime);
            }
            else
            {
                // register property an extend the CurrentView variable 
                this.CurrentView.Filter += new FilterEventHandler(FilterByFromDateTime);
                this.canRemoveFromDateTimeFilter = true;
            }
        }

        /// <summary>
        /// Adds the call state filter.
        /// </summary>
        private void AddCallStateFilter()
        {
            // Re-attaching makes the view run FilterByCallState again after SelectedState changes.
            if (this.canRemoveCallStateFilter)
            {
                this.CurrentView.Filter -= new FilterEventHandler(FilterByCallState);
                this.CurrentView.Filter += new FilterEventHandler(FilterByCallState);
            }
            else
            {
                // register property on the Current View
                this.CurrentView.Filter += new FilterEventHandler(FilterByCallState);
                this.canRemoveCallStateFilter = true;
            }
        }

        /// <summary>
        /// Adds the PrimaryState filter.
        /// </summary>
        public void AddPrimaryCallStateFilter()
        {
            // Public, unlike the other Add methods, and it reads CurrentView without a null check,
            // so outside callers need the view to be set.
            if (this.canRemovePrimaryCallStateFilter)
            {
                this.CurrentView.Filter -= new FilterEventHandler(FilterByPrimaryCallState);
                this.CurrentView.Filter += new FilterEventHandler(FilterByPrimaryCallState);
            }
            else
            {
                // register property on the Current View
                this.CurrentView.Filter += new FilterEventHandler(FilterByPrimaryCallState);
                this.canRemovePrimaryCallStateFilter = true;
            }
        }

        /// <summary>
        /// Adds the general filter.
        /// </summary>
        private void AddGeneralFilter()
        {
            // Re-attaching FilterByAll is how each change to the typed text re-filters the list.
            if (this.canRemoveGeneralFilter)
            {
                this.CurrentView.Filter -= new FilterEventHandler(FilterByAll);
                this.CurrentView.Filter += new FilterEventHandler(FilterByAll);
            }
            else
            {
                // register property on the Current View
                this.CurrentView.Filter += new FilterEventHandler(FilterByAll);
                this.canRemoveGeneralFilter = true;
            }
        }

        /// <summary>
        /// Resets the filters.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ResetFilters(object obj)
        {
            // Each Remove method uses CurrentView without a null check, so a reset needs the view
            // to have arrived. Each also writes its property through the setter while its flag is
            // still true. That setter calls ApplyFilter, which can attach the handler again before
            // the flag is cleared.
            this.RemoveFromDateTimeFilter();
            this.RemoveToDateTimeFilter();
            this.RemovePrimaryCallStateFilter();
            this.RemoveCallStateFilter();
            this.RemoveGeneralFilter();
        }

        /// <summary>
        /// Removes the to date time filter.
        /// </summary>
        private void RemoveToDateTimeFilter()
        {
            this.CurrentView.Filter -= new FilterEventHandler(FilterByToDateTime);
            // The defaults notify, and bound controls then read the getters, which turn them back
            // into today with an end time of 23:59:59. After a reset the list therefore shows only
            // today's calls.
            this.FilterToDate = default(DateTime);
            this.StateTimeTo = default(TimeSpan);
            this.canRemoveToDateTimeFilter = false;
        }

        /// <summary>
        /// Removes the general filter.
        /// </summary>
        private void RemoveGeneralFilter()
        {
            this.CurrentView.Filter -= new FilterEventHandler(FilterByAll);
            // Null reads back as an empty string, so FilterByAll passes everything even if the
            // setter has re-attached it.
            this.FilterText = null;
            this.canRemoveGeneralFilter = false;
        }

        /// <summary>
        /// Removes the call state filter.
        /// </summary>
        private void RemoveCallStateFilter()
        {
            this.CurrentView.Filter -= new FilterEventHandler(FilterByCallState);
            // Writing All always re-applies the state filter (see the setter), which passes every
            // item because All is the first key.
            this.SelectedState = ThreeGCallState.All;
            this.canRemoveCallStateFilter = false;
        }

        /// <summary>
        /// Removes the PrimaryState filter.
        /// </summary>
        private void RemovePrimaryCallStateFilter()
        {
            this.CurrentView.Filter -= new FilterEventHandler(FilterByPrimaryCallState);
            // Direction All also collapses the state combo box and shrinks the state list to All
            // through CheckComboBoxVisibility and DynamicSetComboBoxState.
            this.SelectedPrimaryState = PrimaryState.All;
            this.canRemovePrimaryCallStateFilter = false;
        }

        /// <summary>
        /// Removes from date time filter.
        /// </summary>
        private void RemoveFromDateTimeFilter()
        {
            this.CurrentView.Filter -= new FilterEventHandler(FilterByFromDateTime);
            // The start bound reads back as today at 00:00:00 once bindings read the getters
            // again.
            this.FilterFromDate = default(DateTime);
            this.StateTimeFrom = default(TimeSpan);
            this.canRemoveFromDateTimeFilter = false;
        }

        #endregion Filter Methods

        /// <summary>
        /// Handles the view_ collection view source message token.
        /// </summary>
        /// <param name="token">The token.</param>
        private void Handle_ViewCollectionViewSourceMessageToken(ViewCollectionViewSourceMessageToken token)
        {
            // Assigning through the property attaches the direction, state and date filters in one
            // step.
            this.CurrentView = token.CurrentView;
        }

        /// <summary>
        /// Handles the help command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void HandleHelpCommand(object obj)
        {
            // Process.Start opens the help page with the shell's default program for that file
            // type.
            Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, HelpFile));
        }

        /// <summary>
        /// Runs on DataLayer.BaseChange. The collection is refilled in place on the UI thread
        /// through the dispatcher, so the same instance stays bound to the view. If the list has
        /// never been loaded, nothing happens and the lazy getter will load fresh data.
        /// </summary>
        private void CallsChange(object sender, EventArgs e)
        {
            if (reports != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.reports.Clear();
                    foreach (var c in contactService.GetAllCalls())
                    {
                        this.reports.Add(c);
                    }
                }));
            }
        }

        private void HandleRefreshCommand(object obj)
        {
            // Only reloads the data layer; the list is refreshed through BaseChange and
            // CallsChange if the data layer raises that event.
            DataLayer.LoadBase();
        }

        /// <summary>
        /// Handles the call command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void HandleCallCommand(object obj)
        {
            // Dialing needs the port open and a client connected; otherwise a localized notice is
            // shown. An empty number does nothing. The NewCall delegate is invoked without a null
            // check, so it must be assigned before a call is placed.
            if (this.PortConnection.IsOpen && this.PortConnection.IsClientConnected)
            {
                var phoneNumber = this.SelectedItem.Phone;
                if (phoneNumber.Length > 0)
                {
                    this.PortConnection.Call(phoneNumber);
                    // established a 'sucessfull' call while the talking ballon is'nt established yet this notify to open one 
                    this.NewCall(phoneNumber);
                    // The call button stays disabled after dialing until something sets
                    // IsEnabledCallButton back to true.
                    IsEnabledCallButton = false;
                }
            }
            else
            {
                string connectionErrorMessage = Translator.GetString("strSettingsMessageIncorrectPortRecord");
                MessageBox.Show(connectionErrorMessage, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Determines whether this instance [can execute command] the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if this instance can execute command] the specified object; otherwise, <c>false</c>.
        /// </returns>
        private bool HandleCanExecuteOperation(object obj)
        {
            if (selectedItem == null)
            {
                return false;
            }

            // Call and message are offered only for a selected row whose number passes
            // MainViewModel.ValidateNumber.
            if (!MainViewModel.ValidateNumber(selectedItem.Phone))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the message command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void HandleMessageCommand(object obj)
        {
            if (this.PortConnection.IsOpen && this.PortConnection.IsClientConnected)
            {
                var phoneNumber = this.SelectedItem.Phone;
                if (phoneNumber.Length > 0)
                {
                    // Opens the message view for the number through the NewPhoneCallView delegate
                    // without dialing, but it still requires the port connection check above.
                    this.NewPhoneCallView(phoneNumber);
                }
            }
            else
            {
                string connectionErrorMessage = Translator.GetString("strSettingsMessageIncorrectPortRecord");
                MessageBox.Show(connectionErrorMessage, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        internal void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Writes the whole view model to the file, replacing its contents; the property getter
            // makes sure the folder exists. The closing event is never cancelled.
            var serializer = new XmlSerializer(typeof(CallReportsViewModel));

            using (var writer = new StreamWriter(CallReportSerializationFile))
            {
                serializer.Serialize(writer, this);
            }
        }

        private bool HandleCanExecute(object obj)
        {
            // Editing needs only a selection, not a valid number.
            return !(selectedItem == null);
        }

        private void CheckComboBoxVisibility()
        {
            // The strings are Visibility member names, so a binding to a Visibility property can
            // convert them. With direction All the state combo box is hidden and its selection
            // forced to All, so no hidden state filter stays active.
            if (this.selectedPrimaryState == PrimaryState.All)
            {
                this.ComboBoxVisibility = "Collapsed";
                this.SelectedState = ThreeGCallState.All;
            }
            else
            {
                this.ComboBoxVisibility = "Visible";
            }
        }
        #endregion Methods

        /// <summary>
        /// Chooses which Add method ApplyFilter calls; each value matches one handler and one
        /// canRemove flag.
        /// </summary>
        private enum FilterField
        {
            General = 0,
            PrimaryCallState = 1,
            CallState = 2,
            FromDateTime = 3,
            ToDateTime = 4
        }
    }
}
