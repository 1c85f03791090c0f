/*
 * Drives the contact list window. It loads customers from the contact service, filters them by the
 * typed text and exposes commands to add, edit, delete, refresh, call, message, open help and
 * close. Selecting a customer resets the commands that depend on it and clears the phone list; the
 * next read rebuilds that list from the customer's numbers, and ticking one makes it the primary
 * phone. When the data layer raises BaseChange, the loaded list is refilled on the UI thread.
 * Calls and messages go through PortConnection and the NewCall and NewPhoneCallView callbacks,
 * which are assigned from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Telbebex.Framework.Core.Translation;
using RenbeTor.Behavior;
using RenbeTor.Helpers;
using RenbeTor.Helpers.Common;
using RenbeTor.Models;
using RenbeTor.Services;
using RenbeTor.Views;
using RenbeTor.Helpers.Interfaces;

namespace RenbeTor.ViewModels
{
    public class ContactListViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced on every GetSelectedCustomerPhones call and holds the same helpers that
        /// AvailablePhones is built from.
        /// </summary>
        private List<SelectableItemHelper> list;
        private bool showButtons;
        private ICommand ok, addCommand, editCommand, cancelCommand, deleteCommand;
        private PersonViewModel selectedItem;
        private SelectableItemHelper selectedPhone;
        private IDataLayer dataLayer;
        private ObservableCollection<PersonViewModel> customers;
        private ObservableCollection<SelectableItemHelper> availablePhones;
        private ContactService contactService;
        /// <summary>
        /// The last non-null filter text, kept in its original case; Filter receives a lower-cased
        /// copy.
        /// </summary>
        private string textBoxFilter;
        private ICommand helpCommand;
        private Settings config;
        /// <summary>
        /// Size of the customer list as currently shown. It is set when the list loads and again
        /// after each Filter call, so after filtering it counts only the matches.
        /// </summary>
        private int count;
        private Regex regex = new Regex("[^0-9#*+]+");
        private bool isEnabledCallButton = true;
        private ICommand refreshCommand, callCommand, messageCommand;

        /// <summary>
        /// Subscribing to BaseChange lets outside data changes reload the list. CloseAction lets
        /// the contact service close this window through the same save-and-close path the Cancel
        /// command uses.
        /// </summary>
        public ContactListViewModel(IDataLayer datalayer, Settings config, ContactService contactService)
        {
            this.config = config;
            dataLayer = datalayer;
            dataLayer.BaseChange += ContactChange;
            this.contactService = contactService;
            this.contactService.CloseAction = () => CloseCurrentWindow();
        }
        public bool IsForeignBase
        {
            get
            {
                // True only when the data layer is the database implementation.
                return this.dataLayer is DataLayers.DBDataLayer;
            }
        }

        public int Count
        {
            get
            {
                return this.count;
            }
        }
        /// <summary>
        /// Static, so every instance shares it. CloseCurrentWindow resets it to false.
        /// </summary>
        public static bool IsLoaded { get; set; }
        public PersonViewModel EditedContact { get; set; }
        private string HelpFile
        {
            get
            {
                // Picks a relative help page by language, and any language other than Russian or
                // English gets the Bulgarian page.
                switch(dataLayer.Config.Language.Index)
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
        public string TextBoxFilter
        {
            get
            {
                return this.textBoxFilter;
            }

            // A null value is ignored and leaves both the text and the current filter in place.
            // Assigning the same text again reapplies the filter, which the add and delete
            // handlers rely on after they replace the list.
            set
            {
                if (value != null)
                {
                    this.textBoxFilter = value;
                    this.Filter(this.textBoxFilter.ToLower());
                }
            }
        }

        public bool ShowButtons
        {
            get
            {
                return this.showButtons;
            }

            set
            {
                SetField(ref this.showButtons, value);
            }
        }

        public PersonViewModel SelectedItem
        {
            get
            {
                return selectedItem;
            }

            // Edit and delete are rebuilt instead of reused, so bound controls take a new command
            // and check CanExecute against the new selection. Clearing availablePhones makes the
            // next read of AvailablePhones rebuild the phones for this customer.
            set
            {
                selectedItem = value;
                this.OnPropertyChanged("SelectedItem");
                editCommand = new RelayCommand(HandleEditCommand, HandleCanExecute);
                this.OnPropertyChanged("EditCommand");
                deleteCommand = new RelayCommand(HandleDeleteCommand, HandleCanExecute);
                this.OnPropertyChanged("DeleteCommand");

                this.availablePhones = null;
                this.OnPropertyChanged("AvailablePhones");
            }
        }

        public SelectableItemHelper SelectedPhone
        {
            get
            {
                return selectedPhone;
            }

            // Nulling callCommand and messageCommand makes their getters create fresh commands, so
            // the call and message buttons check CanExecute again for the new number.
            set
            {
                this.selectedPhone = value;
                this.callCommand = null;
                this.OnPropertyChanged("IsSelected");
                this.OnPropertyChanged("CallCommand");
                this.messageCommand = null;
                this.OnPropertyChanged("MessageCommand");
                this.OnPropertyChanged("SelectedPhone");
            }
        }

        public ObservableCollection<PersonViewModel> Customers
        {
            // Loaded from the contact service on the first read after the field becomes null; the
            // add and delete handlers null it to force a reload. Count is set here to the full
            // list size.
            get
            {
                if (this.customers == null)
                {
                    customers = new ObservableCollection<PersonViewModel>(this.contactService.GetAllCustomers());
                    this.count = customers.Count;
                    this.OnPropertyChanged("Count");
                }

                return this.customers;
            }
        }

        public ObservableCollection<SelectableItemHelper> AvailablePhones
        {
            get
            {
                // After a rebuild, the phone flagged IsSelected is chosen, which is the primary
                // phone as GetSelectedCustomerPhones builds it; otherwise the first phone is
                // chosen. With no customer selected the list is empty and SelectedPhone becomes
                // null.
                if (availablePhones == null)
                {
                    availablePhones = new ObservableCollection<SelectableItemHelper>(GetSelectedCustomerPhones());
                    SelectableItemHelper selected = availablePhones.Where(a => a.IsSelected).FirstOrDefault<SelectableItemHelper>();
                    // The field was assigned just before this, so this read of AvailablePhones
                    // returns it without rebuilding again.
                    this.SelectedPhone = selected != null ? selected  : this.AvailablePhones.FirstOrDefault<SelectableItemHelper>();
                }

                return this.availablePhones;
            }
        }
        
        /// <summary>
        /// Adds the primary phone first and marks it selected, then adds the second and third
        /// phones only when they differ from the empty string. Each helper is hooked to
        /// vm_PropertyChanged, so ticking it promotes that number.
        /// </summary>
        private IEnumerable<SelectableItemHelper> GetSelectedCustomerPhones()
        {
            list = new List<SelectableItemHelper>();
            if (this.selectedItem != null)
            {
                SelectableItemHelper phone = new SelectableItemHelper(selectedItem.Phone, true);
                list.Add(phone);
                phone.PropertyChanged += vm_PropertyChanged;
                if (selectedItem.SecondPhone != string.Empty)
                {
                    phone = new SelectableItemHelper(selectedItem.SecondPhone, false);
                    phone.PropertyChanged += vm_PropertyChanged;
                    list.Add(phone);
                }
                if (selectedItem.ThirdPhone != string.Empty)
                {
                    phone = new SelectableItemHelper(selectedItem.ThirdPhone, false);
                    phone.PropertyChanged += vm_PropertyChanged;
                    list.Add(phone);
                }
            }
            return list;
        }

        /// <summary>
        /// Acts only when a helper becomes selected. The chosen number becomes Phone, and the slot
        /// it came from takes the old primary, so numbers swap rather than repeat. For example,
        /// with Phone A and SecondPhone B, picking B gives Phone B and SecondPhone A. All three
        /// numbers are then copied onto the underlying customer, and IsChange is set so a later
        /// save writes them.
        /// </summary>
        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SelectableItemHelper selectedItemHelper = (SelectableItemHelper)sender;
            if (selectedItemHelper == null || !selectedItemHelper.IsSelected)
            {
                return;
            }

            int Index = availablePhones.IndexOf(selectedItemHelper);
            string oldPhone = this.selectedItem.Phone;
            this.SelectedItem.Phone = selectedItemHelper.Item.ToString();
            if (SelectedItem.Phone == SelectedItem.SecondPhone)
            {
                SelectedItem.SecondPhone = oldPhone;
            }

            if (SelectedItem.Phone == SelectedItem.ThirdPhone)
            {
                SelectedItem.ThirdPhone = oldPhone;
            }

            this.SelectedItem.Customer.Phone = SelectedItem.Phone;
            this.SelectedItem.Customer.SecondPhone = SelectedItem.SecondPhone;
            this.SelectedItem.Customer.ThirdPhone = SelectedItem.ThirdPhone;
            this.SelectedItem.Customer.IsChange = true;

            // The field is not cleared here, so bindings get the same helper objects back; the
            // list is rebuilt only after SelectedItem changes.
            this.OnPropertyChanged("AvailablePhones");
        }
        public bool IsSelectedItem
        {
            get
            {
                if (this.selectedItem == null)
                {
                    return false;
                }

                return true;
            }
        }
        public bool IsEnabledCallButton
        {
            get
            {
                return this.isEnabledCallButton;
            }

            set
            {
                this.isEnabledCallButton = value;
                this.OnPropertyChanged("IsEnabledCallButton");
            }
        }

        /// <summary>
        /// These must be assigned before the call or message commands run, because their handlers
        /// use them directly.
        /// </summary>
        public IConnectionService PortConnection { get; set; }
        public Action<string> NewCall { get; set; }
        public Action<string> NewPhoneCallView { get; set; }

        /// <summary>
        /// Each command is created on first read and then cached. Only edit, delete, call and
        /// message are ever replaced, and the selection setters do that.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                if (this.refreshCommand == null)
                {
                    this.refreshCommand =
                        new RelayCommand(HandleRefreshCommand);
                }

                return this.refreshCommand;
            }
        }
        public ICommand OKCommand
        {
            get
            {
                if (this.ok == null)
                {
                    this.ok =
                        new RelayCommand(HandleOkCommand);
                }

                return this.ok;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    cancelCommand =
                        new RelayCommand(HandleCancelCommand);
                }

                return this.cancelCommand;
            }
        }

        public ICommand AddCommand
        {
            get
            {
                if (this.addCommand == null)
                {
                    this.addCommand =
                        new RelayCommand(HandleAddCommand);
                }

                return this.addCommand;
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                if (this.helpCommand == null)
                {
                    this.helpCommand =
                        new RelayCommand(HandleHelpCommand);
                }

                return this.helpCommand;
            }
        }

        public ICommand EditCommand
        {
            get
            {
                if (this.editCommand == null)
                {
                    this.editCommand =
                        new RelayCommand(HandleEditCommand, HandleCanExecute);
                }

                return this.editCommand;
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (this.deleteCommand == null)
                {
                    this.deleteCommand =
                        new RelayCommand(HandleDeleteCommand, HandleCanExecute);
                }

                return this.deleteCommand;
            }
        }

        public ICommand CallCommand
        {
            get
            {
                if (this.callCommand == null)
                {
                    this.callCommand =
                        new RelayCommand(HandleCallCommand, HandleCanExecuteOperation);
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
                    this.messageCommand =
                        new RelayCommand(HandleMessageCommand, HandleCanExecuteOperation);
                }

                return this.messageCommand;
            }
        }

        private void HandleCallCommand(object obj)
        {
            // Dials only when the port is open and a client is connected; otherwise it shows the
            // incorrect-port message. After dialing it reports the number through NewCall and
            // disables the call button, which only the IsEnabledCallButton setter turns back on.
            if (this.PortConnection.IsOpen && this.PortConnection.IsClientConnected)
            {
                string call = this.SelectedPhone.Item.ToString();
                if (call.Length != 0)
                {
                    this.PortConnection.Call(call);
                    this.NewCall(call);
                    IsEnabledCallButton = false;
                }
            }
            else
            {
                string message = Translator.GetString("strSettingsMessageIncorrectPortRecord");
                MessageBox.Show(message, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Enabled only when a phone is selected and MainViewModel.ValidateNumber accepts its text.
        /// </summary>
        private bool HandleCanExecuteOperation(object obj)
        {
            if (this.SelectedPhone == null)
            {
                return false;
            }

            if (!MainViewModel.ValidateNumber(this.SelectedPhone.Item.ToString()))
            {
                return false;
            }
            
            return true;
        }

        private void HandleMessageCommand(object obj)
        {
            if (PortConnection.IsOpen && PortConnection.IsClientConnected)
            {
                // Unlike calling, this removes spaces from the number before passing it to
                // NewPhoneCallView, and it places no call here.
                string call = this.SelectedPhone.Item.ToString().Replace(" ", string.Empty);
                if (call.Length != 0)
                {
                    this.NewPhoneCallView(call);
                }
            }
            else
            {
                string message = Translator.GetString("strSettingsMessageIncorrectPortRecord");
                MessageBox.Show(message, Translator.GetString("strAttention"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private void HandleHelpCommand(object obj)
        {
            // Opens the help page through the shell, with the path resolved against the
            // application's startup folder.
            Process.Start(Path.Combine(System.Windows.Forms.Application.StartupPath, HelpFile));
        }
        /// <summary>
        /// Assigns only when the value changes, and in that case it always raises ShowButtons, so
        /// it fits only that property.
        /// </summary>
        protected void SetField(ref bool field, bool value)
        {
            if (!Equals(field, value))
            {
                field = value;
                this.OnPropertyChanged("ShowButtons");
            }
        }

        private ICollectionView GetDefaultView<T>(IEnumerable<T> collection)
        {
            return CollectionViewSource.GetDefaultView(collection);
        }

        /// <summary>
        /// Sets the filter on the list's default collection view, not on the list itself, so every
        /// control bound to that view shows only the matches. Name, city, address and email are
        /// compared lower-cased, while phone is compared as typed; filterText already arrives
        /// lower-cased. For example, typing Sof becomes sof and matches the city Sofia. An empty
        /// text removes the filter.
        /// </summary>
        private void Filter(string filterText)
        {
            ICollectionView viewSource = this.GetDefaultView<PersonViewModel>(this.customers);
            if (string.IsNullOrEmpty(filterText))
            {
                viewSource.Filter = null;
            }
            else
            {
                viewSource.Filter =
                    item =>
                    {
                        PersonViewModel model = item as PersonViewModel;
                        if (model == null)
                        {
                            return false;
                        }

                        if (model.Name.ToLower().Contains(filterText) ||
                            model.Phone.Contains(filterText) ||
                            model.City.ToLower().Contains(filterText) ||
                            model.Address.ToLower().Contains(filterText) ||
                            model.Email.ToLower().Contains(filterText))
                        {
                            return true;
                        }

                        return false;
                    };
            }

            this.count = ((CollectionView)viewSource).Count;
            this.OnPropertyChanged("Count");
        }

        private void HandleAddCommand(object obj)
        {
            contactService.EditContact(null, true);
            this.customers = null;
            this.OnPropertyChanged("Customers");
            // The new list's view takes the filter that is still typed in.
            this.TextBoxFilter = this.textBoxFilter;
        }

        /// <summary>
        /// Saves first. With the buttons hidden it reopens the editor for the selected contact.
        /// With the buttons shown it closes the window, which saves a second time.
        /// </summary>
        private void HandleOkCommand(object obj)
        {
            this.dataLayer.SaveChanges(null);
            if (this.ShowButtons == false)
            {
                if (this.selectedItem != null)
                {
                    HandleEditCommand(obj);
                }
            }
            else
            {
                HandleCancelCommand(obj);
            }
        }

        /// <summary>
        /// Needs a selected customer. HandleCanExecute and HandleOkCommand both check for one
        /// before this runs. Raising Customers without clearing the field only refreshes bindings
        /// and does not reload the list.
        /// </summary>
        private void HandleEditCommand(object obj)
        {
            contactService.EditContact(this.selectedItem.Customer, !IncommingCallViewModel.Flag);
            this.OnPropertyChanged("Customers");
        }

        private bool HandleCanExecute(object obj)
        {
            if (selectedItem == null)
            {
                return false;
            }

            return true;
        }

        private void HandleDeleteCommand(object obj)
        {
            // The confirmation uses a Windows Forms Yes/No box with a new NativeWindow as owner.
            // Only Yes deletes the contact, then reloads the list and reapplies the typed filter.
            System.Windows.Forms.NativeWindow window = new System.Windows.Forms.NativeWindow();
            string message = Translator.GetString("strDeleteCustomer");
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(window, message, Translator.GetString("strDeleteCaption"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                this.contactService.DeleteContact(this.SelectedItem);
                this.customers = null;
                this.OnPropertyChanged("Customers");
                this.TextBoxFilter = this.textBoxFilter;
            }
        }

        private void HandleCancelCommand(object obj)
        {
            CloseCurrentWindow();
        }

        /// <summary>
        /// Saves pending changes before closing and clears the shared IsLoaded flag. The contact
        /// service reaches this method too, through CloseAction.
        /// </summary>
        private void CloseCurrentWindow()
        {
            this.dataLayer.SaveChanges(null);
            CloseWindowsAction();
            IsLoaded = false;
        }

        /// <summary>
        /// Does nothing until the list has been loaded. The refill runs through the application
        /// dispatcher, so a BaseChange raised on another thread still updates the bound collection
        /// on the UI thread. Clearing and re-adding keeps the same collection instance, so the
        /// collection view and its filter stay attached.
        /// </summary>
        private void ContactChange(object sender, EventArgs e)
        {
            if (customers != null)
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                customers.Clear();
                foreach (var person in contactService.GetAllCustomers())
                {
                     customers.Add(person);
                }
            }));
        }

        /// <summary>
        /// Only asks the data layer to reload. This view model's list changes only when BaseChange
        /// is raised.
        /// </summary>
        private void HandleRefreshCommand(object obj)
        {
            dataLayer.LoadBase();
        }
    }

    /// <summary>
    /// Wraps one value with a selectable flag for list binding. The constructor sets the flag
    /// without notification, and the setter raises IsSelected only on a real change, so setting the
    /// same value twice notifies once.
    /// </summary>
    public class SelectableItemHelper : BaseViewModel
    {
        private bool isSelected;

        public SelectableItemHelper(object item, bool isSelected = false)
        {
            this.Item = item;
            this.isSelected = isSelected;
        }

        public object Item
        {
            get;
            private set;
        }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
    }
}
